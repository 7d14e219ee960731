/*
 * Maps each Stream member onto one IStream vtable slot: 3 and 4 for Read and Write, then 5, 6, 8
 * and 12 for Seek, SetSize, Commit and Stat. Every failing HRESULT throws through TestHResult. The
 * pointer comes from the constructor and is released only in Dispose.
 */
using System;
using System.IO;

namespace JaltaTia.MAPI
{
	/// <summary>
	/// A Stream over a native IStream (ISequentialStream::Read/Write, IStream::Seek/SetSize/
	/// Commit/Stat). Dispose releases the IStream.
	/// </summary>
	public partial class MapiStream
	{
		public override unsafe long Length
		{
			get
			{
				_STATSTG stat;
				// STATFLAG_NONAME leaves pwcsName unset, so there is no name string to free
				// afterwards.
				MAPILibrary.TestHResult(((delegate* unmanaged[Stdcall]<IStream*, _STATSTG*, uint, int>)MAPILibrary.VtblSlot(pStream, 12))(pStream, &stat, MAPIWrapper.MapiDefs.STATFLAG_NONAME), "Cannot read the stream's size");
				return (long)stat.cbSize;
			}
		}

		public override unsafe int Read(byte[] buffer, int offset, int count)
		{
			uint read = 0;
			fixed (byte* p = buffer)
			{
				// Returns the count that IStream reports, which can be below count and is 0 at the
				// end of the stream.
				MAPILibrary.TestHResult(((delegate* unmanaged[Stdcall]<IStream*, byte*, uint, uint*, int>)MAPILibrary.VtblSlot(pStream, 3))(pStream, p + offset, (uint)count, &read), "Cannot read the stream");
			}
			return (int)read;
		}

		public override unsafe void Write(byte[] buffer, int offset, int count)
		{
			uint written = 0;
			fixed (byte* p = buffer)
			{
				MAPILibrary.TestHResult(((delegate* unmanaged[Stdcall]<IStream*, byte*, uint, uint*, int>)MAPILibrary.VtblSlot(pStream, 4))(pStream, p + offset, (uint)count, &written), "Cannot write the stream");
			}
		}

		/// <summary>
		/// SeekOrigin's values are STREAM_SEEK_SET, _CUR and _END.
		/// </summary>
		public override unsafe long Seek(long offset, SeekOrigin origin)
		{
			ulong position = 0;
			// The returned value is the new absolute position, whatever the origin was.
			MAPILibrary.TestHResult(((delegate* unmanaged[Stdcall]<IStream*, long, uint, ulong*, int>)MAPILibrary.VtblSlot(pStream, 5))(pStream, offset, (uint)origin, &position), "Cannot seek the stream");
			return (long)position;
		}

		public override unsafe void SetLength(long value)
		{
			MAPILibrary.TestHResult(((delegate* unmanaged[Stdcall]<IStream*, ulong, int>)MAPILibrary.VtblSlot(pStream, 6))(pStream, (ulong)value), "Cannot size the stream");
		}

		public override unsafe void Flush()
		{
			// Commits with flags 0.
			MAPILibrary.TestHResult(((delegate* unmanaged[Stdcall]<IStream*, uint, int>)MAPILibrary.VtblSlot(pStream, 8))(pStream, 0), "Cannot commit the stream");
		}

		protected override unsafe void Dispose(bool disposing)
		{
			// Nulling the pointer makes a second Dispose skip the release.
			if (pStream != null)
			{
				MAPILibrary.UlRelease(pStream);
				pStream = null;
			}
			base.Dispose(disposing);
		}
	}
}
