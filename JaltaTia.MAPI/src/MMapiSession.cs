using System;
using System.Collections;
using System.Runtime.InteropServices;

using MAPIWrapper;

namespace JaltaTia.MAPI
{
	public partial class MMapi
	{
		/// <summary>
		/// Initialises MAPI and opens the profile admin. Logon opens a session.
		/// </summary>
		public MMapi()
		{
			unsafe
			{
				MAPILibrary.TestHResult(MAPILibrary.MAPIInitialize(null), "MAPI could not be initialised");
			}
			profileAdmin = new MapiProfileAdmin();
		}

		/// <summary>
		/// Opens an extended MAPI session on that profile. Without a profile MAPI asks for one.
		/// </summary>
		public unsafe void Logon(int hwnd, string profile)
		{
			RAII_Session session;
			session.p = null;
			RAII_NativeString name;
			name.p = profile == null ? null : (void*)Marshal.StringToHGlobalAnsi(profile);
			try
			{
				uint flags = MapiDefs.MAPI_EXTENDED | MapiDefs.MAPI_NEW_SESSION | (profile == null ? MapiDefs.MAPI_LOGON_UI : 0);
				MAPILibrary.TestHResult(MAPILibrary.MAPILogonEx((uint)hwnd, (sbyte*)name.p, null, flags, &session.p), "Logon failed");
				this.pSes = session.p;
				session.p = null;
				this.hWnd = hwnd;
			}
			finally
			{
				MAPILibrary.DestroyNativeString(&name);
				MAPILibrary.DestroySession(&session);
			}
		}

		public unsafe void Logoff(int hwnd)
		{
			IMAPISession* p = this.pSes;
			if (p != null)
			{
				((delegate* unmanaged[Stdcall]<IMAPISession*, nint, uint, uint, int>)MAPILibrary.VtblSlot(p, 17))(p, hwnd, 0, 0);
				MAPILibrary.UlRelease(p);
				this.pSes = null;
			}
		}

		/// <summary>
		/// Opens every message store of the session, for writing. The caller disposes them.
		/// </summary>
		public unsafe ArrayList GetMessageStores()
		{
			IMAPISession* p = this.pSes;
			if (p == null)
			{
				throw new MapiServiceException("Not logged on");
			}
			IMAPITable* table = null;
			MAPILibrary.TestHResult(((delegate* unmanaged[Stdcall]<IMAPISession*, uint, IMAPITable**, int>)MAPILibrary.VtblSlot(p, 4))(p, 0, &table), "Cannot list the message stores");
			ArrayList stores = new ArrayList();
			foreach (object[] row in MAPILibrary.QueryAllRows(table, MapiProperty.ENTRYID, MapiProperty.DISPLAY_NAME))
			{
				byte[] entryId = (byte[])row[0];
				IMsgStore* store = null;
				fixed (byte* eid = entryId)
				{
					MAPILibrary.TestHResult(((delegate* unmanaged[Stdcall]<IMAPISession*, nint, uint, byte*, _GUID*, uint, IMsgStore**, int>)MAPILibrary.VtblSlot(p, 5))(p, this.hWnd, (uint)entryId.Length, eid, null, MapiDefs.MDB_WRITE | MapiDefs.MAPI_BEST_ACCESS, &store), "Cannot open message store " + row[1]);
				}
				stores.Add(new MailStore(store, (string)row[1]));
			}
			return stores;
		}

		/// <summary>
		/// The root folder of a store, from which its whole folder tree is reached.
		/// </summary>
		public unsafe MailFolder GetRootFolder(MailStore store)
		{
			IMsgStore* p = store.Interface;
			uint type = 0;
			IMAPIFolder* folder = null;
			MAPILibrary.TestHResult(((delegate* unmanaged[Stdcall]<IMsgStore*, uint, byte*, _GUID*, uint, uint*, IMAPIFolder**, int>)MAPILibrary.VtblSlot(p, 17))(p, 0, null, null, MapiDefs.MAPI_BEST_ACCESS, &type, &folder), "Cannot open the root folder of " + store.Name);
			return new MailFolder(store, folder, store.Name, null);
		}
	}
}
