/*
 * Wraps one IProfAdmin that is opened in the constructor and released in Dispose. Its methods call
 * the native interface through vtable slots. CreateProfile builds a profile in four native steps:
 * it creates the profile, opens that profile's service admin, adds the service and then configures
 * that service. Profile names and paths are passed as ANSI strings in global memory, and each one
 * is freed in a finally block.
 */
using System;
using System.Runtime.InteropServices;

using MAPIWrapper;

namespace JaltaTia.MAPI
{
	public partial class MapiProfileAdmin
	{
		public unsafe MapiProfileAdmin()
		{
			IProfAdmin* p = null;
			// With flags 0. A failing HRESULT throws through TestHResult, so lpProfAdmin is only
			// set on success.
			MAPILibrary.TestHResult(MAPILibrary.MAPIAdminProfiles(0, &p), "Cannot open the profile admin");
			lpProfAdmin = p;
		}

		/// <summary>
		/// Nulling the pointer makes a second Dispose do nothing.
		/// </summary>
		public unsafe void Dispose()
		{
			if (lpProfAdmin != null)
			{
				MAPILibrary.UlRelease(lpProfAdmin);
				lpProfAdmin = null;
			}
		}

		/// <summary>
		/// Creates a profile whose one service is the personal folders file (.pst) at that path,
		/// so that a Logon on it opens that file as its message store.
		/// </summary>
		public unsafe void CreateProfile(string profile, string pstPath)
		{
			RAII_NativeString name;
			name.p = (void*)Marshal.StringToHGlobalAnsi(profile);
			RAII_NativeString service;
			service.p = (void*)Marshal.StringToHGlobalAnsi("MSUPST MS");
			RAII_NativeString path;
			path.p = (void*)Marshal.StringToHGlobalAnsi(pstPath);
			IProfAdmin* p = lpProfAdmin;
			IMsgServiceAdmin* admin = null;
			try
			{
				// If a later step fails, the profile created here stays in place; DeleteProfile
				// removes it.
				MAPILibrary.TestHResult(((delegate* unmanaged[Stdcall]<IProfAdmin*, void*, void*, nint, uint, int>)MAPILibrary.VtblSlot(p, 5))(p, name.p, null, 0, 0), "Cannot create profile " + profile);
				// The service admin opened here belongs to this method and is released in the
				// finally block.
				MAPILibrary.TestHResult(((delegate* unmanaged[Stdcall]<IProfAdmin*, void*, void*, nint, uint, IMsgServiceAdmin**, int>)MAPILibrary.VtblSlot(p, 11))(p, name.p, null, 0, 0, &admin), "Cannot open the services of " + profile);
				MAPILibrary.TestHResult(((delegate* unmanaged[Stdcall]<IMsgServiceAdmin*, void*, void*, nint, uint, int>)MAPILibrary.VtblSlot(admin, 5))(admin, service.p, null, 0, 0), "Cannot add personal folders to " + profile);
				IMAPITable* table = null;
				MAPILibrary.TestHResult(((delegate* unmanaged[Stdcall]<IMsgServiceAdmin*, uint, IMAPITable**, int>)MAPILibrary.VtblSlot(admin, 4))(admin, 0, &table), "Cannot list the services of " + profile);
				// The profile is new, so the first row of its service table is taken as the
				// service that was just added, and its SERVICE_UID names that service to
				// ConfigureMsgService.
				byte[] uid = (byte[])MAPILibrary.QueryAllRows(table, MapiProperty.SERVICE_UID)[0][0];
				_SPropValue prop = default(_SPropValue);
				prop.ulPropTag = MapiDefs.PR_PST_PATH;
				prop.lpsz = (nint)path.p;
				fixed (byte* u = uid)
				{
					// Passes one property, PR_PST_PATH, which points at the ANSI path string. That
					// string stays allocated until the finally block.
					MAPILibrary.TestHResult(((delegate* unmanaged[Stdcall]<IMsgServiceAdmin*, byte*, nint, uint, uint, _SPropValue*, int>)MAPILibrary.VtblSlot(admin, 9))(admin, u, 0, 0, 1, &prop), "Cannot set the personal folders file of " + profile);
				}
			}
			finally
			{
				MAPILibrary.UlRelease(admin);
				MAPILibrary.DestroyNativeString(&name);
				MAPILibrary.DestroyNativeString(&service);
				MAPILibrary.DestroyNativeString(&path);
			}
		}

		public unsafe void DeleteProfile(string profile)
		{
			RAII_NativeString name;
			name.p = (void*)Marshal.StringToHGlobalAnsi(profile);
			IProfAdmin* p = lpProfAdmin;
			try
			{
				// Slot 6, with flags 0.
				MAPILibrary.TestHResult(((delegate* unmanaged[Stdcall]<IProfAdmin*, void*, uint, int>)MAPILibrary.VtblSlot(p, 6))(p, name.p, 0), "Cannot delete profile " + profile);
			}
			finally
			{
				MAPILibrary.DestroyNativeString(&name);
			}
		}
	}
}
