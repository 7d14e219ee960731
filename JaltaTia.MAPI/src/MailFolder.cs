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
			IMAPIFolder* p = lpFolder;
			
			if (p != null) {
				MAPILibrary.UlRelease(p);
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

		/// <summary>
		/// Takes over the reference held by folder.
		/// </summary>
		internal unsafe MailFolder(MailStore store, IMAPIFolder* folder, string name, MapiIdentifier id)
			: base((IMAPIContainer*)folder)
		{
			mailStore = store;
			lpFolder = folder;
			this.name = name;
			this.id = id;
		}

		/// <summary>
		/// Opens the folders directly under this one. The caller disposes them.
		/// </summary>
		public unsafe System.Collections.ArrayList GetSubFolders()
		{
			string[] names;
			MapiIdentifier[] ids = GetEntries(true, out names);
			System.Collections.ArrayList folders = new System.Collections.ArrayList();
			for (int i = 0; i < ids.Length; i++)
			{
				folders.Add(new MailFolder(mailStore, (IMAPIFolder*)OpenEntry(ids[i]), names[i], ids[i]));
			}
			return folders;
		}

		/// <summary>
		/// Opens the messages of this folder. The caller disposes them.
		/// </summary>
		public unsafe System.Collections.ArrayList GetMessages()
		{
			string[] names;
			MapiIdentifier[] ids = GetEntries(false, out names);
			System.Collections.ArrayList messages = new System.Collections.ArrayList();
			for (int i = 0; i < ids.Length; i++)
			{
				Message message = new Message((IMessage*)OpenEntry(ids[i]));
				message.Id = ids[i];
				messages.Add(message);
			}
			return messages;
		}
	}	
}
