/*
 * Declares the MAPI32 entry points and the C++ allocator used by the wrapper, and adds helpers
 * that move data between managed values and native MAPI structures. The native structures are read
 * and written through raw offsets rather than fields. In an _SBinary, for example, the count sits
 * at offset 0 and the buffer pointer at offset 4. The Destroy* helpers each take an RAII_* holder,
 * read the pointer it stores and release it the matching way: UlRelease for interface pointers,
 * MAPIFreeBuffer for MAPI buffers, FreeProws for row sets and Marshal.FreeHGlobal for HGlobal
 * strings.
 */
using System;
using System.Runtime.InteropServices;
using System.Security;

namespace JaltaTia.MAPI
{
	internal static partial class MAPILibrary
	{
		/// <summary>
		/// Drops one reference on an IUnknown-style pointer; the DestroySession, DestroyTable,
		/// DestroyFolder and similar helpers call it for interface holders.
		/// </summary>
		[DllImport("MAPI32.DLL", ExactSpelling = true, PreserveSig = true, SetLastError = true, CallingConvention = CallingConvention.StdCall, EntryPoint = "UlRelease")]
		[SuppressUnmanagedCodeSecurity]
		public unsafe static extern uint UlRelease(void* lpUnknown);

		[DllImport("MAPI32.DLL", ExactSpelling = true, PreserveSig = true, SetLastError = true, CallingConvention = CallingConvention.StdCall, EntryPoint = "MAPILogonEx")]
		[SuppressUnmanagedCodeSecurity]
		public unsafe static extern int MAPILogonEx(uint ulUIParam, sbyte* lpszProfileName, sbyte* lpszPassword, uint flFlags, IMAPISession** lppSession);

		[DllImport("MAPI32.DLL", ExactSpelling = true, PreserveSig = true, SetLastError = true, CallingConvention = CallingConvention.StdCall, EntryPoint = "HrQueryAllRows")]
		[SuppressUnmanagedCodeSecurity]
		public unsafe static extern int HrQueryAllRows(IMAPITable* lpTable, _SPropTagArray* lpPropTags, _SRestriction* lpRestriction, _SSortOrderSet* lpSortOrderSet, int crowsMax, _SRowSet** lppRows);

		[DllImport("MAPI32.DLL", ExactSpelling = true, PreserveSig = true, SetLastError = true, CallingConvention = CallingConvention.StdCall, EntryPoint = "MAPIUninitialize")]
		[SuppressUnmanagedCodeSecurity]
		public static extern void MAPIUninitialize();

		[DllImport("MAPI32.DLL", ExactSpelling = true, PreserveSig = true, SetLastError = true, CallingConvention = CallingConvention.StdCall, EntryPoint = "MAPIInitialize")]
		[SuppressUnmanagedCodeSecurity]
		public unsafe static extern int MAPIInitialize(void* lpMapiInit);

		[DllImport("MAPI32.DLL", ExactSpelling = true, PreserveSig = true, SetLastError = true, CallingConvention = CallingConvention.StdCall, EntryPoint = "MAPIAllocateBuffer")]
		[SuppressUnmanagedCodeSecurity]
		public unsafe static extern int MAPIAllocateBuffer(uint cbSize, void** lppBuffer);

		[DllImport("MAPI32.DLL", ExactSpelling = true, PreserveSig = true, SetLastError = true, CallingConvention = CallingConvention.StdCall, EntryPoint = "FreeProws")]
		[SuppressUnmanagedCodeSecurity]
		public unsafe static extern void FreeProws(_SRowSet* prows);

		[DllImport("MAPI32.DLL", ExactSpelling = true, PreserveSig = true, SetLastError = true, CallingConvention = CallingConvention.StdCall, EntryPoint = "MAPIFreeBuffer")]
		[SuppressUnmanagedCodeSecurity]
		public unsafe static extern uint MAPIFreeBuffer(void* lpBuffer);

		[DllImport("MSVCP140_ATOMIC_WAIT.dll", ExactSpelling = true, PreserveSig = true, SetLastError = true, CallingConvention = CallingConvention.Cdecl, EntryPoint = "??3@YAXPAX@Z")]
		[SuppressUnmanagedCodeSecurity]
		public unsafe static extern void delete(void* p);

		[DllImport("MSVCP140_ATOMIC_WAIT.dll", ExactSpelling = true, PreserveSig = true, SetLastError = true, CallingConvention = CallingConvention.Cdecl, EntryPoint = "??2@YAPAXI@Z")]
		[SuppressUnmanagedCodeSecurity]
		public unsafe static extern void* @new(uint size);

		[DllImport("MAPI32.DLL", ExactSpelling = true, PreserveSig = true, SetLastError = true, CallingConvention = CallingConvention.StdCall, EntryPoint = "HrGetOneProp")]
		[SuppressUnmanagedCodeSecurity]
		public unsafe static extern int HrGetOneProp(IMAPIProp* lpMapiProp, uint ulPropTag, _SPropValue** lppProp);

		[DllImport("MAPI32.DLL", ExactSpelling = true, PreserveSig = true, SetLastError = true, CallingConvention = CallingConvention.StdCall, EntryPoint = "MAPIAdminProfiles")]
		[SuppressUnmanagedCodeSecurity]
		public unsafe static extern int MAPIAdminProfiles(uint ulFlags, IProfAdmin** lppProfAdmin);

		[DllImport("MAPI32.DLL", ExactSpelling = true, PreserveSig = true, SetLastError = true, CallingConvention = CallingConvention.StdCall, EntryPoint = "HrSetOneProp")]
		[SuppressUnmanagedCodeSecurity]
		public unsafe static extern int HrSetOneProp(IMAPIProp* lpMapiProp, _SPropValue* lpProp);

		/// <summary>
		/// Reads the pointer at offset 4 (the byte buffer, not the count at offset 0) and frees it;
		/// a null pointer is skipped.
		/// </summary>
		internal unsafe static void DestroySBinary(RAII_SBinary* holder)
		{
			void* value = *(void**)((nint)holder + 4);
			if (value != null)
			{
				MAPIFreeBuffer(value);
			}
		}

		/// <summary>
		/// The holder's first field is the row set; FreeProws releases it as a whole.
		/// </summary>
		internal unsafe static void DestroyRows(RAII_DBRows* holder)
		{
			_SRowSet* value = *(_SRowSet**)holder;
			if (value != null)
			{
				FreeProws(value);
			}
		}

		/// <summary>
		/// Pairs with Marshal.StringToHGlobalAnsi/Uni as used in SetNamedProperty; the holder is
		/// not reset, so calling this twice on one holder frees twice.
		/// </summary>
		internal unsafe static void DestroyNativeString(RAII_NativeString* holder)
		{
			void* value = *(void**)holder;
			if (value != null)
			{
				nint handle = new IntPtr(value);
				Marshal.FreeHGlobal(handle);
			}
		}

		/// <summary>
		/// Writes the count first; for an empty id the pointer field is left unwritten. Otherwise
		/// it allocates count bytes with MAPIAllocateBuffer into the pointer at offset 4 and copies
		/// the id's bytes there.
		/// </summary>
		internal unsafe static void IdToSbin(MapiIdentifier mi, _SBinary* sbin)
		{
			int count = mi.Data.Length;
			*(int*)sbin = count;
			if (count != 0)
			{
				_SBinary* ptr = (_SBinary*)((nint)sbin + 4);
				TestHResult(MAPIAllocateBuffer((uint)count, (void**)ptr));
				nint destination = new IntPtr(*(int*)ptr);
				Marshal.Copy(mi.Data, 0, destination, *(int*)sbin);
			}
		}

		/// <summary>
		/// An empty binary leaves mi.Data as it was; otherwise mi.Data is replaced with a fresh
		/// copy of the native bytes.
		/// </summary>
		internal unsafe static void SbinToId(_SBinary* sbin, MapiIdentifier mi)
		{
			uint count = (uint)(*(int*)sbin);
			if (count != 0)
			{
				mi.Data = new byte[count];
				nint source = new IntPtr(*(int*)((nint)sbin + 4));
				Marshal.Copy(source, mi.Data, 0, *(int*)sbin);
			}
		}

		/// <summary>
		/// Same steps as IdToSbin, but for a plain byte array; the allocated buffer belongs to the
		/// caller and is freed through MAPIFreeBuffer.
		/// </summary>
		internal unsafe static void BytesToSbin(byte[] b, _SBinary* sbin)
		{
			int count = b.Length;
			*(int*)sbin = count;
			if (count != 0)
			{
				_SBinary* ptr = (_SBinary*)((nint)sbin + 4);
				TestHResult(MAPIAllocateBuffer((uint)count, (void**)ptr));
				nint destination = new IntPtr(*(int*)ptr);
				Marshal.Copy(b, 0, destination, *(int*)sbin);
			}
		}

		/// <summary>
		/// Returns null, not an empty array, when the count is 0. The buffer pointer is read at
		/// sizeof(nint) past the count.
		/// </summary>
		internal unsafe static byte[] SbinToBytes(_SBinary* sbin)
		{
			uint count = (uint)(*(int*)sbin);
			if (count != 0)
			{
				byte[] array = new byte[count];
				nint source = new IntPtr(*(void**)((nint)sbin + sizeof(nint)));
				Marshal.Copy(source, array, 0, *(int*)sbin);
				return array;
			}
			return null;
		}

		/// <summary>
		/// Stores the count after the allocation; the HRESULT from MAPIAllocateBuffer is not tested
		/// here.
		/// </summary>
		internal unsafe static void CreateSBinary(int size, _SBinary* sbin)
		{
			MAPIAllocateBuffer((uint)size, (void**)((nint)sbin + 4));
			*(int*)sbin = size;
		}

		/// <summary>
		/// Passes the structure's own address to MAPIFreeBuffer, so psb must itself be a
		/// MAPI-allocated block.
		/// </summary>
		internal unsafe static void FreeSBinary(_SBinary* psb)
		{
			MAPIFreeBuffer(psb);
		}

		/// <summary>
		/// Forwards with a null message to the two-argument overload.
		/// </summary>
		internal static void TestHResult(int hr)
		{
			TestHResult(hr, null);
		}

		internal unsafe static void DestroySession(RAII_Session* holder)
		{
			void* value = *(void**)holder;
			if (value != null)
			{
				UlRelease(value);
			}
		}

		internal unsafe static void DestroyRestriction(RAII_SRestriction* holder)
		{
			void* value = *(void**)holder;
			if (value != null)
			{
				MAPIFreeBuffer(value);
			}
		}

		internal unsafe static void DestroySortOrderSet(RAII_SSortOrderSet* holder)
		{
			void* value = *(void**)holder;
			if (value != null)
			{
				MAPIFreeBuffer(value);
			}
		}

		internal unsafe static void DestroyTable(RAII_Table* holder)
		{
			void* value = *(void**)holder;
			if (value != null)
			{
				UlRelease(value);
			}
		}

		internal unsafe static void DestroyFolder(RAII_Folder* holder)
		{
			void* value = *(void**)holder;
			if (value != null)
			{
				UlRelease(value);
			}
		}

		/// <summary>
		/// Both arrays must be non-null, or reading Length throws. Arrays of different lengths
		/// return false at once, two empty arrays count as equal, and otherwise the first differing
		/// byte ends the loop.
		/// </summary>
		internal static bool ByteArrayCompare(byte[] ba1, byte[] ba2)
		{
			int length = ba1.Length;
			if (length != ba2.Length)
			{
				return false;
			}
			int i = 0;
			if (0 < length)
			{
				do
				{
					if (ba1[i] != ba2[i])
					{
						return false;
					}
					i++;
				}
				while (i < length);
			}
			return true;
		}

		internal unsafe static void DestroyMessageList(RAII_MessageList* holder)
		{
			void* value = *(void**)holder;
			if (value != null)
			{
				UlRelease(value);
			}
		}

		internal unsafe static void DestroyMessage(RAII_MDMessage* holder)
		{
			void* value = *(void**)holder;
			if (value != null)
			{
				UlRelease(value);
			}
		}

		internal unsafe static void DestroyAttach(RAII_MDAttach* holder)
		{
			void* value = *(void**)holder;
			if (value != null)
			{
				UlRelease(value);
			}
		}

		internal unsafe static void DestroyAttachTag(RAII_AttachTag* holder)
		{
			void* value = *(void**)holder;
			if (value != null)
			{
				MAPIFreeBuffer(value);
			}
		}

		/// <summary>
		/// Stores the value byte by byte in little-endian order, so offset needs no alignment;
		/// 0x12345678 becomes the bytes 78 56 34 12.
		/// </summary>
		internal unsafe static void WriteUInt32(byte* ppta, int offset, uint i)
		{
			*(sbyte*)(offset + (nint)ppta) = (sbyte)i;
			*(sbyte*)(offset + (nint)ppta + 1) = (sbyte)(i >>> 8);
			*(sbyte*)(offset + (nint)ppta + 2) = (sbyte)(i >>> 16);
			*(sbyte*)(offset + (nint)ppta + 3) = (sbyte)(i >>> 24);
		}

		internal unsafe static _SPropTagArray* PropTagArrayFromProperties(MapiProperty[] props)
		{
			int index = 0;
			int offset;
			byte* ppta = (byte*)@new(4u * (uint)props.Length + 4u);
			WriteUInt32(ppta, 0, (uint)props.Length);
			if (0 < props.Length)
			{
				offset = 4;
				do
				{
					WriteUInt32(ppta, offset, (uint)props[index]);
					index++;
					offset += 4;
				}
				while (index < props.Length);
			}
			return (_SPropTagArray*)ppta;
		}

		/// <summary>
		/// Guid.ToByteArray gives the 16 bytes in the native GUID field order (Data1 to Data3
		/// little-endian, then Data4), so a raw copy fills the _GUID.
		/// </summary>
		internal unsafe static void GuidToNative(ref Guid mguid, _GUID* guid)
		{
			byte[] array = mguid.ToByteArray();
			nint destination = new IntPtr(guid);
			Marshal.Copy(array, 0, destination, array.Length);
		}

		/// <summary>
		/// ToFileTime converts to UTC ticks since 1601. The low 32 bits go to offset 0 and the high
		/// 32 bits to offset 4.
		/// </summary>
		internal unsafe static void DateTimeToFileTime(ref DateTime dt, _FILETIME* ft)
		{
			long fileTime = dt.ToFileTime();
			*(int*)ft = (int)fileTime;
			*(uint*)((nint)ft + 4) = (uint)(fileTime >>> 32);
		}

		internal unsafe static DateTime FileTimeToDateTime(_FILETIME* ft)
		{
			// Casting the low half through uint stops sign extension. A low half of 0xFFFFFFFF
			// read as int would be -1 and would set every high bit after the OR. FromFileTime
			// returns local time.
			return DateTime.FromFileTime((long)(uint)(*(int*)((nint)ft + 4)) << 32 | (uint)(*(int*)ft));
		}

		/// <summary>
		/// Frees a plain MAPI buffer held in the holder's first field; null is skipped.
		/// </summary>
		internal unsafe static void DestroyBuffer(RAII_MAPIBuffer* holder)
		{
			void* value = *(void**)holder;
			if (value != null)
			{
				MAPIFreeBuffer(value);
			}
		}
	}
}
