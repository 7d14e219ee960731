using System;
using System.Runtime.InteropServices;

namespace JaltaTia.MAPI
{
	public partial class MapiProp
	{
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
}
