/*
 * Holds a profile-admin interface pointer in a class that remote callers reach by reference, not
 * by copy.
 */
using System;
using MAPILib;

namespace JaltaTia.MAPI
{	
	public partial class MapiProfileAdmin : MarshalByRefObject, IDisposable
	{
		private unsafe IProfAdmin* lpProfAdmin;
		
		public unsafe bool Disposed { get { return (lpProfAdmin == null)? true : false; } }

		public System.Collections.ArrayList ListProfiles()
		{
			return null;
		}
	}
}
