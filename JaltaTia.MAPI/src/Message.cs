using System;

using MAPILib;

namespace JaltaTia.MAPI
{
	/// <summary>
	/// Wraps one unmanaged IMessage pointer. The wrapper owns one reference to it, which Dispose
	/// gives back.
	/// </summary>
	public class Message : MapiProp
	{
		
		/// <summary>
		/// Only Dispose clears this. Interface returns it unchanged and keeps no extra reference.
		/// </summary>
		private unsafe IMessage* messagePtr;
		
		private string from;
		private string from_email;
		private string subject;
		private string to;
		private int size;
		private DateTime sentDate;
		
		/// <summary>
		/// Public field, so callers can overwrite it. Nothing in this class checks that it matches
		/// the wrapped pointer.
		/// </summary>
		public MapiIdentifier Id;
		
		
		/// <summary>
		/// Callers get the raw pointer without an added reference. They must not release it or use
		/// it after Dispose.
		/// </summary>
		public unsafe IMessage* Interface {	get { return messagePtr; } }
		public string From      { get { return from; }}
		public string FromEmail { get { return from_email; }}
		public string Subject   { get { return subject; }}
		public string ToEmail   { get { return to; }}
		public int Size         { get { return size; }}
		public DateTime SentDate{ get { return sentDate; }}

		/// <summary>
		/// From the IUnknown that an Outlook item gives (its MAPIOBJECT). The message takes its own
		/// reference, so the caller still releases the one it holds.
		/// </summary>
		public unsafe Message(IntPtr unknown)
			: this((IMessage*)MAPILibrary.QueryInterface(unknown, MAPIWrapper.MapiDefs.IID_IMessage))
		{
		}

		/// <summary>
		/// Takes over the reference held by message.
		/// </summary>
		internal unsafe Message(IMessage* message)
			: base((IMAPIProp*)message)
		{
			messagePtr = message;
		}

		/// <summary>
		/// Opens every attachment listed in the attachment table. The caller disposes them.
		/// </summary>
		public unsafe System.Collections.ArrayList GetAttachments()
		{
			IMessage* p = messagePtr;
			IMAPITable* table = null;
			MAPILibrary.TestHResult(((delegate* unmanaged[Stdcall]<IMessage*, uint, IMAPITable**, int>)MAPILibrary.VtblSlot(p, 14))(p, 0, &table), "Cannot read the attachment table");
			System.Collections.ArrayList attachments = new System.Collections.ArrayList();
			foreach (object[] row in MAPILibrary.QueryAllRows(table, MapiProperty.ATTACH_NUM))
			{
				IAttach* attach = null;
				MAPILibrary.TestHResult(((delegate* unmanaged[Stdcall]<IMessage*, uint, _GUID*, uint, IAttach**, int>)MAPILibrary.VtblSlot(p, 15))(p, (uint)(int)row[0], null, MAPIWrapper.MapiDefs.MAPI_BEST_ACCESS, &attach), "Cannot open attachment " + row[0]);
				attachments.Add(new MessageAttachment(attach));
			}
			return attachments;
		}

		/// <summary>
		/// Releases the message reference, then nulls the pointer. A second call finds null and
		/// does nothing, so calling Dispose twice is harmless.
		/// </summary>
		public unsafe override void Dispose()
		{
			IMessage* p = messagePtr;
			
			// Guards against releasing a pointer that was never set or was already released.
			if (p != null) {
				MAPILibrary.UlRelease(p);
			}
			// Nulling after release stops a later Dispose from releasing the same reference again.
			messagePtr = null;
		}
	}
}
