using System;
using System.Runtime.InteropServices;

namespace JaltaTia.MAPI
{
	internal static partial class MAPILibrary
	{
		/// <summary>
		/// Success and warnings pass. A failure throws: a network error as
		/// NetworkConnectionException, a refused access as AccessDeniedException, any other as
		/// MapiServiceException, with the HRESULT in the message.
		/// </summary>
		internal static void TestHResult(int hr, string message)
		{
			if (hr >= 0)
			{
				return;
			}
			string text = (message ?? "MAPI call failed") + " (HRESULT 0x" + hr.ToString("X8") + ")";
			switch ((uint)hr)
			{
				case 0x80040115: // MAPI_E_NETWORK_ERROR
					throw new NetworkConnectionException(text);
				case 0x80070005: // MAPI_E_NO_ACCESS
					throw new AccessDeniedException(text);
				default:
					throw new MapiServiceException(text);
			}
		}

		/// <summary>
		/// The method in that slot of a native interface's vtable.
		/// </summary>
		internal unsafe static void* VtblSlot(void* p, int slot)
		{
			return (*(void***)p)[slot];
		}

		/// <summary>
		/// IUnknown::QueryInterface: the interface with its own reference, for the caller to release.
		/// </summary>
		internal unsafe static void* QueryInterface(IntPtr unknown, Guid iid)
		{
			_GUID native;
			GuidToNative(ref iid, &native);
			void* p = (void*)unknown;
			void* result = null;
			TestHResult(((delegate* unmanaged[Stdcall]<void*, _GUID*, void**, int>)VtblSlot(p, 0))(p, &native, &result), "The object does not give the interface " + iid);
			return result;
		}

		/// <summary>
		/// A property value as a boxed object: int for PT_LONG, bool for PT_BOOLEAN, string for the
		/// string types, byte[] for PT_BINARY (null when empty).
		/// </summary>
		internal unsafe static object PropValueToObject(_SPropValue* value)
		{
			switch ((MapiPropertyType)(value->ulPropTag & 0xFFFF))
			{
				case MapiPropertyType.Int16:
					return value->i;
				case MapiPropertyType.Int32:
					return value->l;
				case MapiPropertyType.Boolean:
					return value->b != 0;
				case MapiPropertyType.Int64:
					return value->li;
				case MapiPropertyType.Double:
					return value->dbl;
				case MapiPropertyType.SysTime:
					return FileTimeToDateTime(&value->ft);
				case MapiPropertyType.AsciiString:
					return Marshal.PtrToStringAnsi(value->lpsz);
				case MapiPropertyType.UnicodeString:
					return Marshal.PtrToStringUni(value->lpsz);
				case MapiPropertyType.Binary:
					return SbinToBytes(&value->bin);
				default:
					throw new MapiServiceException("Property type 0x" + (value->ulPropTag & 0xFFFF).ToString("X4") + " is not supported");
			}
		}

		/// <summary>
		/// All rows of a table, each holding the values of the columns asked for (null where a row
		/// has no value). The table is released.
		/// </summary>
		internal unsafe static object[][] QueryAllRows(IMAPITable* pTable, params MapiProperty[] columns)
		{
			RAII_Table table;
			table.p = pTable;
			RAII_DBRows rows;
			rows.p = null;
			_SPropTagArray* tags = PropTagArrayFromProperties(columns);
			try
			{
				TestHResult(HrQueryAllRows(pTable, tags, null, null, 0, &rows.p), "Cannot read the table");
				object[][] result = new object[rows.p->cRows][];
				_SRow* row = &rows.p->aRow;
				for (int i = 0; i < result.Length; i++)
				{
					result[i] = new object[columns.Length];
					for (int j = 0; j < columns.Length; j++)
					{
						_SPropValue* value = row[i].lpProps + j;
						if ((value->ulPropTag & 0xFFFF) != (uint)MapiPropertyType.Error)
						{
							result[i][j] = PropValueToObject(value);
						}
					}
				}
				return result;
			}
			finally
			{
				delete(tags);
				DestroyRows(&rows);
				DestroyTable(&table);
			}
		}
	}
}
