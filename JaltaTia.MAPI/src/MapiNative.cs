using System;
using System.Runtime.InteropServices;

// The native MAPI interfaces and structures that the wrapper reaches through pointers, laid out as
// MAPI's headers lay them out (pointer-sized members follow the process, so 32 and 64 bits both
// match). Interfaces are opaque: their methods are called through the vtable slot numbers in MAPI's
// declaration order.

public struct IMAPIProp { }
public struct IMAPIContainer { }
public struct IMAPIFolder { }
public struct IMAPISession { }
public struct IMAPITable { }
public struct IMsgStore { }
public struct IMessage { }
public struct IAttach { }
public struct IStream { }
public struct IProfAdmin { }
public struct IMsgServiceAdmin { }

public struct _SRestriction { }
public struct _SSortOrderSet { }

[StructLayout(LayoutKind.Sequential, Size = 16)]
public struct _GUID { }

public struct _FILETIME
{
	public uint dwLowDateTime;
	public uint dwHighDateTime;
}

public unsafe struct _SBinary
{
	public uint cb;
	public byte* lpb;
}

[StructLayout(LayoutKind.Explicit)]
public struct _SPropValue
{
	[FieldOffset(0)] public uint ulPropTag;
	[FieldOffset(4)] public uint dwAlignPad;
	[FieldOffset(8)] public short i;
	[FieldOffset(8)] public int l;
	[FieldOffset(8)] public ushort b;
	[FieldOffset(8)] public long li;
	[FieldOffset(8)] public double dbl;
	[FieldOffset(8)] public _FILETIME ft;
	[FieldOffset(8)] public nint lpsz;
	[FieldOffset(8)] public _SBinary bin;
}

/// <summary>
/// A count followed by that many tags; aulPropTag is the first.
/// </summary>
public struct _SPropTagArray
{
	public uint cValues;
	public uint aulPropTag;
}

public unsafe struct _SRow
{
	public uint ulAdrEntryPad;
	public uint cValues;
	public _SPropValue* lpProps;
}

/// <summary>
/// A count followed by that many rows; aRow is the first.
/// </summary>
public struct _SRowSet
{
	public uint cRows;
	public _SRow aRow;
}

/// <summary>
/// Kind is the union of lID (MNID_ID, in its low 32 bits) and lpwstrName (MNID_STRING).
/// </summary>
public unsafe struct _MAPINAMEID
{
	public _GUID* lpguid;
	public uint ulKind;
	public nint Kind;
}

public struct _STATSTG
{
	public nint pwcsName;
	public uint type;
	public ulong cbSize;
	public _FILETIME mtime;
	public _FILETIME ctime;
	public _FILETIME atime;
	public uint grfMode;
	public uint grfLocksSupported;
	public _GUID clsid;
	public uint grfStateBits;
	public uint reserved;
}

// Holders that free what they hold when their scope ends (MAPILibrary.Destroy*).
public unsafe struct RAII_Session { public IMAPISession* p; }
public unsafe struct RAII_Table { public IMAPITable* p; }
public unsafe struct RAII_Folder { public IMAPIFolder* p; }
public unsafe struct RAII_MessageList { public IMAPITable* p; }
public unsafe struct RAII_MDMessage { public IMessage* p; }
public unsafe struct RAII_MDAttach { public IAttach* p; }
public unsafe struct RAII_DBRows { public _SRowSet* p; }
public unsafe struct RAII_SRestriction { public _SRestriction* p; }
public unsafe struct RAII_SSortOrderSet { public _SSortOrderSet* p; }
public unsafe struct RAII_AttachTag { public _SBinary* p; }
public unsafe struct RAII_MAPIBuffer { public void* p; }
public unsafe struct RAII_NativeString { public void* p; }
public struct RAII_SBinary { public _SBinary sb; }

namespace MAPIWrapper
{
	/// <summary>
	/// Interface ids and flags of MAPI's headers that the wrapper passes.
	/// </summary>
	internal static class MapiDefs
	{
		public static readonly Guid IID_IMessage = new Guid("00020307-0000-0000-C000-000000000046");
		public static readonly Guid IID_IAttachment = new Guid("00020308-0000-0000-C000-000000000046");
		public static readonly Guid IID_IStream = new Guid("0000000C-0000-0000-C000-000000000046");

		public const uint MAPI_MODIFY = 0x1;
		public const uint MAPI_CREATE = 0x2;
		public const uint MAPI_BEST_ACCESS = 0x10;
		public const uint MDB_WRITE = 0x4;
		public const uint KEEP_OPEN_READWRITE = 0x2;
		public const uint MAPI_LOGON_UI = 0x1;
		public const uint MAPI_NEW_SESSION = 0x2;
		public const uint MAPI_EXTENDED = 0x20;
		public const uint MNID_ID = 0;
		public const uint STATFLAG_NONAME = 1;
		public const uint PR_PST_PATH = 0x6700001E;
	}
}
