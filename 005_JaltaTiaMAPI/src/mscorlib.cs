using System;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;

namespace JaltaTia.MAPI
{
	public class NetworkConnectionException : Exception
	{
		public NetworkConnectionException()
		{
		}

		public NetworkConnectionException(string message)
			: base(message)
		{
		}
	}

	public class AccessDeniedException : Exception
	{
		public AccessDeniedException()
		{
		}

		public AccessDeniedException(string message)
			: base(message)
		{
		}
	}

	public class MapiServiceException : Exception
	{
		public MapiServiceException()
		{
		}

		public MapiServiceException(string message)
			: base(message)
		{
		}
	}

	public partial class MapiStream : Stream
	{
		private unsafe IStream* pStream;

		public override bool CanRead
		{
			get
			{
				return true;
			}
		}

		public override bool CanSeek
		{
			get
			{
				return true;
			}
		}

		public override bool CanWrite
		{
			get
			{
				return true;
			}
		}

		/// <summary>
		/// Position is carried out through Seek, so setting it moves the native stream pointer and
		/// reading it performs a zero-length seek.
		/// </summary>
		public override long Position
		{
			get
			{
				return Seek(0L, SeekOrigin.Current);
			}
			set
			{
				Seek(value, SeekOrigin.Begin);
			}
		}

		public unsafe MapiStream(IStream* pStream)
		{
			this.pStream = pStream;
		}
	}

	public class MapiProp : IDisposable
	{
		protected bool needsSave;

		protected unsafe IMAPIProp* pMapiPropInterface;

		public unsafe MapiProp(IMAPIProp* interfac)
		{
			pMapiPropInterface = interfac;
		}

		/// <summary>
		/// The property type is the low 16 bits of the tag. For example, tag 0x0037001F gives type
		/// 0x001F.
		/// </summary>
		public static MapiPropertyType GetPropType(MapiProperty prop)
		{
			return (MapiPropertyType)((int)prop & 0xFFFF);
		}

		public virtual void Dispose()
		{
		}

		/// <summary>
		/// The value as a boxed object (see MAPILibrary.PropValueToObject). A property the object
		/// doesn't hold throws MapiServiceException.
		/// </summary>
		public unsafe object GetProperty(MapiProperty prop)
		{
			_SPropValue* value = null;
			MAPILibrary.TestHResult(MAPILibrary.HrGetOneProp(pMapiPropInterface, (uint)prop, &value), "Cannot read property " + prop);
			try
			{
				return MAPILibrary.PropValueToObject(value);
			}
			finally
			{
				MAPILibrary.MAPIFreeBuffer(value);
			}
		}

		/// <summary>
		/// A named property: the id that the GUID and id map to in this object's store, read as
		/// that type. One never set throws MapiServiceException.
		/// </summary>
		public object GetNamedProperty(Guid guid, int id, MapiPropertyType type)
		{
			return GetProperty((MapiProperty)GetNamedPropertyTag(guid, id, type, false));
		}

		/// <summary>
		/// Maps the GUID and id to a property id (made on first use) and sets the value. Types
		/// PT_LONG, PT_BOOLEAN and the string types are written.
		/// </summary>
		public unsafe void SetNamedProperty(Guid guid, int id, MapiPropertyType type, object value)
		{
			_SPropValue prop = default(_SPropValue);
			prop.ulPropTag = GetNamedPropertyTag(guid, id, type, true);
			RAII_NativeString text;
			text.p = null;
			try
			{
				switch (type)
				{
					case MapiPropertyType.Int32:
						prop.l = Convert.ToInt32(value);
						break;
					case MapiPropertyType.Boolean:
						prop.b = (ushort)(Convert.ToBoolean(value) ? 1 : 0);
						break;
					case MapiPropertyType.AsciiString:
						text.p = (void*)Marshal.StringToHGlobalAnsi((string)value);
						prop.lpsz = (nint)text.p;
						break;
					case MapiPropertyType.UnicodeString:
						text.p = (void*)Marshal.StringToHGlobalUni((string)value);
						prop.lpsz = (nint)text.p;
						break;
					default:
						throw new MapiServiceException("Property type " + type + " can't be written");
				}
				MAPILibrary.TestHResult(MAPILibrary.HrSetOneProp(pMapiPropInterface, &prop), "Cannot write named property " + id);
			}
			finally
			{
				MAPILibrary.DestroyNativeString(&text);
			}
		}

		/// <summary>
		/// IMAPIProp::SaveChanges, keeping the object open for further changes.
		/// </summary>
		public unsafe void SaveChanges()
		{
			IMAPIProp* p = pMapiPropInterface;
			MAPILibrary.TestHResult(((delegate* unmanaged[Stdcall]<IMAPIProp*, uint, int>)MAPILibrary.VtblSlot(p, 4))(p, MAPIWrapper.MapiDefs.KEEP_OPEN_READWRITE), "Cannot save changes");
		}

		/// <summary>
		/// IMAPIProp::GetIDsFromNames for one MNID_ID name; the tag is the id found with the type
		/// asked for.
		/// </summary>
		private unsafe uint GetNamedPropertyTag(Guid guid, int id, MapiPropertyType type, bool create)
		{
			_GUID nativeGuid;
			MAPILibrary.GuidToNative(ref guid, &nativeGuid);
			_MAPINAMEID name;
			name.lpguid = &nativeGuid;
			name.ulKind = MAPIWrapper.MapiDefs.MNID_ID;
			name.Kind = id;
			_MAPINAMEID* names = &name;
			_SPropTagArray* tags = null;
			IMAPIProp* p = pMapiPropInterface;
			MAPILibrary.TestHResult(((delegate* unmanaged[Stdcall]<IMAPIProp*, uint, _MAPINAMEID**, uint, _SPropTagArray**, int>)MAPILibrary.VtblSlot(p, 13))(p, 1, &names, create ? MAPIWrapper.MapiDefs.MAPI_CREATE : 0, &tags), "Cannot map named property " + id);
			try
			{
				uint tag = tags->aulPropTag;
				if ((tag & 0xFFFF) == (uint)MapiPropertyType.Error)
				{
					throw new MapiServiceException("Named property " + id + " is not set");
				}
				return (tag & 0xFFFF0000) | (uint)type;
			}
			finally
			{
				MAPILibrary.MAPIFreeBuffer(tags);
			}
		}
	}

	[Serializable]
	public class MapiIdentifier : ICloneable
	{
		public byte[] Data;

		/// <summary>
		/// Takes a copy of the array, so later changes by the caller do not affect this identifier.
		/// A null argument throws.
		/// </summary>
		public MapiIdentifier(byte[] data)
		{
			Data = new byte[data.Length];
			data.CopyTo(Data, 0);
		}

		public MapiIdentifier()
		{
		}

		/// <summary>
		/// A deep copy. It throws if Data was never set.
		/// </summary>
		public virtual object Clone()
		{
			MapiIdentifier mapiIdentifier = new MapiIdentifier();
			mapiIdentifier.Data = new byte[Data.Length];
			Data.CopyTo(mapiIdentifier.Data, 0);
			return mapiIdentifier;
		}
	}

	public partial class MessageAttachment : MapiProp
	{
		private unsafe IAttach* pAttach;

		private MapiAttachMethod method;

		private string filename;

		private int size;

		public int Size
		{
			get
			{
				return size;
			}
		}

		public string Filename
		{
			get
			{
				return filename;
			}
		}

		public MapiAttachMethod AttachMethod
		{
			get
			{
				return method;
			}
		}

		/// <summary>
		/// Clears the pointer after releasing it, so a second Dispose does not release the
		/// interface twice.
		/// </summary>
		public override unsafe void Dispose()
		{
			IAttach* ptr = pAttach;
			if (ptr != null)
			{
				MAPILibrary.UlRelease(ptr);
				pAttach = null;
			}
		}

		/// <summary>
		/// Suppresses the finalizer and then calls Finalize directly through reflection, so the
		/// finalizer's cleanup runs exactly once, immediately.
		/// </summary>
		public void Release()
		{
			GC.SuppressFinalize(this);
			typeof(MessageAttachment).GetMethod("Finalize", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(this, null);
		}
	}
}
