/*
 * Holds the exceptions, the base fields of the property and stream wrappers, the entry id holder
 * and the attachment's cached values and release. The attachment and stream wrappers each keep one
 * native pointer, which is released once through MAPILibrary.UlRelease and then set to null.
 * MapiProp only stores the interface it is given.
 */
using System;
using System.IO;
using System.Reflection;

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

		public override long Position
		{
			get
			{
				// Seeking zero from the current point returns the position without moving it.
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

	public partial class MapiProp : IDisposable
	{
		protected bool needsSave;

		protected unsafe IMAPIProp* pMapiPropInterface;

		public unsafe MapiProp(IMAPIProp* interfac)
		{
			pMapiPropInterface = interfac;
		}

		public static MapiPropertyType GetPropType(MapiProperty prop)
		{
			// The low 16 bits of a tag are its type; for example, 0x6700001E & 0xFFFF gives
			// 0x001E.
			return (MapiPropertyType)((int)prop & 0xFFFF);
		}

		public virtual void Dispose()
		{
		}
	}

	[Serializable]
	public class MapiIdentifier : ICloneable
	{
		public byte[] Data;

		/// <summary>
		/// Copies data, so later changes to the caller's array don't reach Data. Null data throws.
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
		/// Makes a deep copy with its own array. Data must already be set, since the parameterless
		/// constructor leaves it null.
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
		/// Releases the one reference the attachment holds. Nulling pAttach makes any later call,
		/// such as the one from the finalizer, do nothing.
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
		/// First stops the garbage collector from finalizing this object, then runs the finalizer
		/// through reflection, and the finalizer calls Dispose.
		/// </summary>
		public void Release()
		{
			GC.SuppressFinalize(this);
			typeof(MessageAttachment).GetMethod("Finalize", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(this, null);
		}
	}
}
