// STAND-IN for Outlook's MailItem, Attachments and Attachment (Microsoft.Office.Interop.Outlook).
// Each item is a message of the MAPI32 stand-in (stubs/mapi32), and each attachment one of its
// attachments holding the file's data: MAPIOBJECT hands out their IUnknown as a COM object.
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.Outlook
{
	public enum OlAttachmentType
	{
		olByValue = 1
	}

	internal static class MapiStub
	{
		[DllImport("mapi32")] internal static extern IntPtr MapiStub_CreateMessage(string storePath);
		[DllImport("mapi32")] internal static extern IntPtr MapiStub_AddAttachment(IntPtr message, string fileName, byte[] data, uint cb, uint attachFlags);
		[DllImport("mapi32")] internal static extern uint MapiStub_GetAttachmentData(IntPtr attach, byte[] buffer, uint cb);

		// PR_ATTACH_FLAGS: the attachment is an image that the HTML body shows (cid: reference).
		internal const uint ATT_MHTML_REF = 4;
	}

	public class MailItem
	{
		private readonly Application application;
		internal readonly IntPtr Message;
		private object mapiObject;
		private readonly Attachments attachments;

		internal MailItem(Application application)
		{
			this.application = application;
			Message = MapiStub.MapiStub_CreateMessage(null);
			attachments = new Attachments(this);
		}

		public string Subject { get; set; }
		public string Body { get; set; }
		public string HTMLBody { get; set; }
		public bool Sent { get; private set; }

		public Attachments Attachments
		{
			get { return attachments; }
		}

		public object MAPIOBJECT
		{
			get
			{
				if (mapiObject == null)
					mapiObject = Marshal.GetObjectForIUnknown(Message);
				return mapiObject;
			}
		}

		public void Send()
		{
			if (application.RaiseItemSend(this))
				Sent = true;
		}
	}

	public class Attachments
	{
		private readonly MailItem mailItem;
		private readonly List<Attachment> items = new List<Attachment>();

		internal Attachments(MailItem mailItem)
		{
			this.mailItem = mailItem;
		}

		public int Count
		{
			get { return items.Count; }
		}

		// 1-based, as Outlook's collections are.
		public Attachment this[object Index]
		{
			get { return items[Convert.ToInt32(Index) - 1]; }
		}

		/// <summary>
		/// Type, Position and DisplayName are ignored in this stub, and the file's own name is
		/// used. Outlook honours the attachment type it is given.
		/// </summary>
		public Attachment Add(object Source, object Type, object Position, object DisplayName)
		{
			string path = (string)Source;
			string fileName = Path.GetFileName(path);
			byte[] data = File.ReadAllBytes(path);
			string html = mailItem.HTMLBody;
			uint flags = html != null && html.IndexOf("cid:" + fileName, StringComparison.OrdinalIgnoreCase) >= 0 ? MapiStub.ATT_MHTML_REF : 0;
			IntPtr native = MapiStub.MapiStub_AddAttachment(mailItem.Message, fileName, data, (uint)data.Length, flags);
			Attachment attachment = new Attachment(this, native, fileName);
			items.Add(attachment);
			return attachment;
		}

		internal void Remove(Attachment attachment)
		{
			items.Remove(attachment);
		}
	}

	public class Attachment
	{
		private readonly Attachments parent;
		private readonly IntPtr native;
		private object mapiObject;

		internal Attachment(Attachments parent, IntPtr native, string fileName)
		{
			this.parent = parent;
			this.native = native;
			FileName = fileName;
		}

		public string FileName { get; private set; }

		/// <summary>
		/// Always by value in this stub, unlike Outlook, which reports how each attachment was
		/// added.
		/// </summary>
		public OlAttachmentType Type
		{
			get { return OlAttachmentType.olByValue; }
		}

		public object MAPIOBJECT
		{
			get
			{
				if (mapiObject == null)
					mapiObject = Marshal.GetObjectForIUnknown(native);
				return mapiObject;
			}
		}

		public void SaveAsFile(string Path)
		{
			byte[] data = new byte[MapiStub.MapiStub_GetAttachmentData(native, null, 0)];
			MapiStub.MapiStub_GetAttachmentData(native, data, (uint)data.Length);
			File.WriteAllBytes(Path, data);
		}

		/// <summary>
		/// Only drops the attachment from this list, so the MAPI message keeps it. Outlook's Delete
		/// removes the attachment from the item.
		/// </summary>
		public void Delete()
		{
			parent.Remove(this);
		}
	}
}
