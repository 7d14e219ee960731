using System;

using MAPIWrapper;

namespace JaltaTia.MAPI
{
	public partial class MessageAttachment
	{
		/// <summary>
		/// From the IUnknown that an Outlook attachment gives (its MAPIOBJECT). The attachment
		/// takes its own reference, so the caller still releases the one it holds.
		/// </summary>
		public unsafe MessageAttachment(IntPtr unknown)
			: this((IAttach*)MAPILibrary.QueryInterface(unknown, MapiDefs.IID_IAttachment))
		{
		}

		/// <summary>
		/// Takes over the reference held by pAttach. Reads the file name, attach method and size.
		/// </summary>
		internal unsafe MessageAttachment(IAttach* pAttach)
			: base((IMAPIProp*)pAttach)
		{
			this.pAttach = pAttach;
			MapiProperty[] props = { MapiProperty.ATTACH_LONG_FILENAME, MapiProperty.ATTACH_FILENAME, MapiProperty.ATTACH_METHOD, MapiProperty.ATTACH_SIZE };
			_SPropTagArray* tags = MAPILibrary.PropTagArrayFromProperties(props);
			uint count = 0;
			_SPropValue* values = null;
			try
			{
				MAPILibrary.TestHResult(((delegate* unmanaged[Stdcall]<IAttach*, _SPropTagArray*, uint, uint*, _SPropValue**, int>)MAPILibrary.VtblSlot(pAttach, 5))(pAttach, tags, 0, &count, &values), "Cannot read the attachment");
				object[] read = new object[count];
				for (int i = 0; i < count; i++)
				{
					if ((values[i].ulPropTag & 0xFFFF) != (uint)MapiPropertyType.Error)
					{
						read[i] = MAPILibrary.PropValueToObject(values + i);
					}
				}
				filename = (string)(read[0] ?? read[1]);
				method = read[2] != null ? (MapiAttachMethod)(int)read[2] : MapiAttachMethod.None;
				size = read[3] != null ? (int)read[3] : 0;
			}
			finally
			{
				MAPILibrary.delete(tags);
				MAPILibrary.MAPIFreeBuffer(values);
			}
		}

		~MessageAttachment()
		{
			Dispose();
		}

		/// <summary>
		/// The attachment's data (PR_ATTACH_DATA_BIN) as a stream. Opened to write, it starts empty
		/// and replaces the data; SaveChanges on the attachment and then its message keeps it.
		/// </summary>
		public unsafe MapiStream OpenData(bool write)
		{
			Guid iid = MapiDefs.IID_IStream;
			_GUID nativeIid;
			MAPILibrary.GuidToNative(ref iid, &nativeIid);
			IStream* stream = null;
			uint flags = write ? MapiDefs.MAPI_MODIFY | MapiDefs.MAPI_CREATE : 0;
			MAPILibrary.TestHResult(((delegate* unmanaged[Stdcall]<IAttach*, uint, _GUID*, uint, uint, IStream**, int>)MAPILibrary.VtblSlot(pAttach, 7))(pAttach, (uint)MapiProperty.ATTACH_DATA_BIN, &nativeIid, 0, flags, &stream), "Cannot open the attachment's data");
			return new MapiStream(stream);
		}
	}
}
