using System;

using MAPILib;



namespace JaltaTia.MAPI
{
	/// <summary>
	/// Contains the MAPI Folder
	/// </summary>
	public class MailFolder : MapiContainer
	{
		
		MailStore mailStore;
		/// <summary>
		/// The folder reference this wrapper owns. Dispose releases it exactly once.
		/// </summary>
		private unsafe IMAPIFolder* lpFolder;
		private string name;
		private MapiIdentifier id;
			
		/// <summary>
		/// Same release-then-null pattern as Message. Repeated calls are no-ops once the pointer is
		/// null.
		/// </summary>
		public override unsafe void Dispose()
		{
			IMAPIFolder* p = (IMAPIFolder*) lpFolder;
			
			if (unchecked((IntPtr)p != (IntPtr)0)) {
				UnmanagedCode.UlRelease(p);
			}
			// After this, Interface returns null, so callers must not cache the earlier pointer.
			lpFolder = null;
		}

		public MapiIdentifier Id { get { return id; }}
		/// <summary>
		/// Raw pointer, no reference added. It is only valid until Dispose.
		/// </summary>
		public unsafe IMAPIFolder* Interface { get { return this.lpFolder; } }
		public string Name { get { return name; } }
	}	
}
