/*
 * Exercises the MAPI wrapper classes against native message and attachment objects made through
 * two mapi32 entry points. ItemUnknown turns each raw pointer into a COM IUnknown. The tests hand
 * that pointer to Message or MessageAttachment and afterwards release the reference ItemUnknown
 * added. The .pst round trip logs on with a throwaway profile and walks store, root folder, first
 * subfolder, message and attachment. It then reads the attachment's data and can overwrite it.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using JaltaTia.MAPI;
using Xunit;

namespace JaltaTia.Tests
{
	public class MAPITests
	{
		// The MAPI32 stand-in's calls that make a message and attachments, as Outlook's would be.
		[DllImport("mapi32")] internal static extern IntPtr MapiStub_CreateMessage(string storePath);
		[DllImport("mapi32")] internal static extern IntPtr MapiStub_AddAttachment(IntPtr message, string fileName, byte[] data, uint cb, uint attachFlags);

		// The add-in's "already compressed" mark (004 Compression.cs).
		static readonly Guid CompressedGuid = new Guid(5, 6, 7, 8, 9, 1, 2, 3, 4, 5, 3);
		const int CompressedId = 554580;

		// What Compression.cs does with an item's MAPIOBJECT: the IUnknown of the COM object.
		static IntPtr ItemUnknown(IntPtr native)
		{
			// Wrapping the pointer in a runtime callable wrapper and asking for its IUnknown again
			// yields a pointer with one extra reference, which each caller gives back with
			// Marshal.Release.
			object mapiObject = Marshal.GetObjectForIUnknown(native);
			return Marshal.GetIUnknownForObject(mapiObject);
		}

		[Fact]
		public void NamedPropertyMarksMessageCompressed()
		{
			IntPtr item = ItemUnknown(MapiStub_CreateMessage(null));
			using (Message message = new Message(item))
			{
				message.SetNamedProperty(CompressedGuid, CompressedId, MapiPropertyType.Boolean, true);
			}
			// A second wrapper on the same pointer reads the mark back, so the test passes only if
			// the value reached the underlying object rather than staying in the first wrapper.
			using (Message message = new Message(item))
			{
				Assert.True((bool)message.GetNamedProperty(CompressedGuid, CompressedId, MapiPropertyType.Boolean));
			}
			Marshal.Release(item);
		}

		[Fact]
		public void MissingNamedPropertyThrowsMapiException()
		{
			IntPtr item = ItemUnknown(MapiStub_CreateMessage(null));
			using (Message message = new Message(item))
			{
				// A freshly generated GUID was never set on this message, so the lookup has
				// nothing to find and must surface as MapiServiceException.
				Assert.Throws<MapiServiceException>(() => message.GetNamedProperty(Guid.NewGuid(), 1, MapiPropertyType.Boolean));
			}
			Marshal.Release(item);
		}

		[Fact]
		public void AttachmentFlagsReadAsInt()
		{
			IntPtr message = MapiStub_CreateMessage(null);
			// Flags value 4 goes in here and must come back out of the attachment's properties.
			IntPtr attachment = ItemUnknown(MapiStub_AddAttachment(message, "logo.png", new byte[] { 1, 2, 3 }, 3, 4));
			MessageAttachment messageAttachment = new MessageAttachment(attachment);
			// The cast binds before the mask, so the flags are read as a boxed int and only bit 4
			// is checked; any other bits set do not affect the result.
			Assert.Equal(4, (int)messageAttachment.GetProperty(MapiProperty.ATTACH_FLAGS) & 4);
			Assert.Equal("logo.png", messageAttachment.Filename);
			messageAttachment.Dispose();
			Marshal.Release(attachment);
		}

		[Fact]
		public void PstAttachmentDataIsReadAndWrittenBack()
		{
			// A fresh GUID in the name keeps runs from sharing a file, and the finally block
			// deletes it.
			string pst = Path.Combine(Path.GetTempPath(), "mapitest-" + Guid.NewGuid() + ".pst");
			byte[] data = new byte[5000];
			// Seed 1 makes the 5000 bytes the same on every run.
			new Random(1).NextBytes(data);
			IntPtr message = MapiStub_CreateMessage(pst);
			Marshal.Release(MapiStub_AddAttachment(message, "photo.jpg", data, (uint)data.Length, 0));
			Marshal.Release(message);
			try
			{
				// The first call returns the bytes stored above and writes three new ones. The
				// second passes null, writes nothing, and must read those three back, showing the
				// write reached the file.
				Assert.Equal(data, ReplacePstAttachment(pst, new byte[] { 9, 8, 7 }));
				Assert.Equal(new byte[] { 9, 8, 7 }, ReplacePstAttachment(pst, null));
			}
			finally
			{
				File.Delete(pst);
			}
		}

		// Walks the .pst's folders to its one attachment, as CML's PST part does; returns its data
		// and writes newData (if any) in its place.
		static byte[] ReplacePstAttachment(string pst, byte[] newData)
		{
			using (MMapi mapi = new MMapi())
			{
				// The profile is created on each call and deleted in finally, so the second call
				// can reuse the same name.
				mapi.ProfileAdmin.CreateProfile("MAPITests", pst);
				mapi.Logon("MAPITests");
				try
				{
					MailStore store = (MailStore)mapi.GetMessageStores()[0];
					using (MailFolder root = mapi.GetRootFolder(store))
					using (MailFolder top = (MailFolder)root.GetSubFolders()[0])
					using (Message message = (Message)top.GetMessages()[0])
					using (MessageAttachment attachment = (MessageAttachment)message.GetAttachments()[0])
					{
						Assert.Equal("photo.jpg", attachment.Filename);
						MemoryStream read = new MemoryStream();
						// OpenData(false) opens the data for reading; the copy is taken before any
						// write, so the original bytes are what gets returned.
						using (MapiStream stream = attachment.OpenData(false))
						{
							stream.CopyTo(read);
						}
						if (newData != null)
						{
							using (MapiStream stream = attachment.OpenData(true))
							{
								stream.Write(newData, 0, newData.Length);
							}
							// The attachment is saved into its message before the message is saved
							// to the store; without both saves the new data stays out of the file.
							attachment.SaveChanges();
							message.SaveChanges();
						}
						store.Dispose();
						return read.ToArray();
					}
				}
				finally
				{
					mapi.Logoff();
					mapi.ProfileAdmin.DeleteProfile("MAPITests");
				}
			}
		}
	}
}
