using System;

using JaltaTia.MAPI;
using MAPIWrapper;

namespace MAPILib
{
	/// <summary>
	/// An IMAPIContainer: the entries that its hierarchy table (sub folders) or contents table
	/// (messages) lists, and OpenEntry on them.
	/// </summary>
	public abstract class MapiContainer : MapiProp
	{
		protected unsafe MapiContainer(IMAPIContainer* container)
			: base((IMAPIProp*)container)
		{
		}

		/// <summary>
		/// The entry ids of the rows, and in names their PR_DISPLAY_NAME (null where none).
		/// </summary>
		protected unsafe MapiIdentifier[] GetEntries(bool hierarchy, out string[] names)
		{
			IMAPIContainer* p = (IMAPIContainer*)pMapiPropInterface;
			IMAPITable* table = null;
			MAPILibrary.TestHResult(((delegate* unmanaged[Stdcall]<IMAPIContainer*, uint, IMAPITable**, int>)MAPILibrary.VtblSlot(p, hierarchy ? 15 : 14))(p, 0, &table), "Cannot read the folder's table");
			object[][] rows = MAPILibrary.QueryAllRows(table, MapiProperty.ENTRYID, MapiProperty.DISPLAY_NAME);
			MapiIdentifier[] ids = new MapiIdentifier[rows.Length];
			names = new string[rows.Length];
			for (int i = 0; i < rows.Length; i++)
			{
				ids[i] = new MapiIdentifier((byte[])rows[i][0]);
				names[i] = (string)rows[i][1];
			}
			return ids;
		}

		/// <summary>
		/// The object with that entry id, with one reference for the caller.
		/// </summary>
		protected unsafe void* OpenEntry(MapiIdentifier id)
		{
			IMAPIContainer* p = (IMAPIContainer*)pMapiPropInterface;
			uint type = 0;
			void* entry = null;
			fixed (byte* eid = id.Data)
			{
				MAPILibrary.TestHResult(((delegate* unmanaged[Stdcall]<IMAPIContainer*, uint, byte*, _GUID*, uint, uint*, void**, int>)MAPILibrary.VtblSlot(p, 16))(p, (uint)id.Data.Length, eid, null, MapiDefs.MAPI_BEST_ACCESS, &type, &entry), "Cannot open the entry");
			}
			return entry;
		}
	}
}
