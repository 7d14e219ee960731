/*
 * Tests the CML library directly on files it generates. Initialise sets the temp folder, image
 * quality 85 and Medium for Word and PowerPoint, and says whether stats are embedded. Each test
 * then calls Process on an input/output pair and checks the CMLResultArgs against the files on
 * disk. Pst builds a mail store through the MAPI test helpers. OnSectionCounted,
 * OnSectionCompressed and StopCompression watch or stop a run over its attachments. Each test has
 * its own CML, disposed before its folder is deleted.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using JaltaTia.CML;
using Xunit;

namespace JaltaTia.Tests
{
	public class CMLTests : IDisposable
	{
		private readonly string dir = Path.Combine(Path.GetTempPath(), "cml-" + Guid.NewGuid().ToString("N"));
		private readonly CML.CML cml = new CML.CML();

		public CMLTests()
		{
			Directory.CreateDirectory(dir);
		}

		public void Dispose()
		{
			// Disposed before the folder it used as temp is removed.
			cml.Dispose();
			Directory.Delete(dir, true);
		}

		private void Initialise(bool embedStats)
		{
			CMLInitArgs init = new CMLInitArgs();
			init.TempDirectory = Path.Combine(dir, "tmp");
			init.ImageCompressionQuality = 85;
			init.WordCompressionQuality = CompressionQuality.Medium;
			init.PowerPointCompressionQuality = CompressionQuality.Medium;
			// With true, the stats travel with the output, so a later Process recognises it, as
			// RecompressionIsRefusedWhenTheStatsSayCompressed shows.
			init.EmbedCompressionSummaryInCustomFileStream = embedStats;
			cml.Initialise(init);
		}

		private string Photo(string name)
		{
			// Saved at 95, above the image quality 85 set in Initialise, so processing has room to
			// shrink it.
			using (var photo = ICLTests.MakePhoto(1200, 900))
				return ICLTests.SaveJpeg(photo, Path.Combine(dir, name), 95);
		}

		/// <summary>A .pst of one message that carries these attachments.</summary>
		private string Pst(params string[] attachments)
		{
			// Always the same path in this test's folder. Each test calls Pst once.
			string pst = Path.Combine(dir, "mail.pst");
			IntPtr message = MAPITests.MapiStub_CreateMessage(pst);
			foreach (string file in attachments)
			{
				byte[] data = File.ReadAllBytes(file);
				// Each attachment is named after its file and carries the file's bytes. Every
				// pointer the helpers return is released once after use.
				Marshal.Release(MAPITests.MapiStub_AddAttachment(message, Path.GetFileName(file), data, (uint)data.Length, 0));
			}
			Marshal.Release(message);
			return pst;
		}

		[Fact]
		public void ImageIsCompressedAndCommented()
		{
			Initialise(false);
			CMLResultArgs r = cml.Process(Photo("photo.jpg"), Path.Combine(dir, "out.jpg"));

			Assert.Null(r.FatalException);
			Assert.False(r.IsOriginal);
			Assert.True(r.NewFileLength < r.OldFileLength);
			Assert.Equal(r.NewFileLength, new FileInfo(r.OutputFileName).Length);
			// Opens the output's document properties and expects a Comments field that starts with
			// "Compressed by".
			var properties = new DSOFile.OleDocumentPropertiesClass();
			properties.Open(r.OutputFileName, true, 0);
			Assert.StartsWith("Compressed by", properties.SummaryProperties.Comments);
		}

		[Theory]
		[InlineData("report.docx")]
		[InlineData("photos.pptx")]
		public void OfficeDocumentIsCompressed(string name)
		{
			Initialise(false);
			string input = Path.Combine(dir, name), output = Path.Combine(dir, "out" + Path.GetExtension(name));
			// Builds the input by type; the output keeps the input's extension.
			if (name.EndsWith(".docx"))
				WordTests.MakeDocument(input);
			else
				PowerPointTests.MakePresentation(input);
			CMLResultArgs r = cml.Process(input, output);

			Assert.Null(r.FatalException);
			Assert.True(r.NewFileLength < r.OldFileLength);
			Assert.Equal(r.NewFileLength, new FileInfo(output).Length);
		}

		[Fact]
		public void RecompressionIsRefusedWhenTheStatsSayCompressed()
		{
			Initialise(true);
			string input = Photo("photo.jpg");
			CMLResultArgs first = cml.Process(input, Path.Combine(dir, "once.jpg"));
			Assert.False(first.IsOriginal);
			// The output's last-write time is copied from the input, to within 1 ms.
			Assert.Equal(File.GetLastWriteTime(input), File.GetLastWriteTime(first.OutputFileName), TimeSpan.FromMilliseconds(1));

			// The second run reads the stats stored by the first. It returns the file unchanged,
			// flags it as previously compressed, reports the stored size equal to the first
			// output's length, and writes identical bytes.
			CMLResultArgs second = cml.Process(first.OutputFileName, Path.Combine(dir, "twice.jpg"));
			Assert.True(second.IsOriginal);
			Assert.True(second.PreviouslyCompressed);
			Assert.Equal(first.NewFileLength, second.PreviouslyCompressedInfo.CompressedSize);
			Assert.Equal(File.ReadAllBytes(first.OutputFileName), File.ReadAllBytes(second.OutputFileName));
		}

		[Fact]
		public void UnknownExtensionThrows()
		{
			Initialise(false);
			string input = Path.Combine(dir, "notes.xyz");
			File.WriteAllText(input, "text");
			// Assert.Throws<Exception> matches only System.Exception itself, not a subclass.
			Exception e = Assert.Throws<Exception>(() => cml.Process(input, input + ".out"));
			Assert.Contains("Unknown input file type", e.Message);
		}

		[Fact]
		public void PstAttachmentsAreCompressedAndTheFileShrinks()
		{
			Initialise(false);
			string notes = Path.Combine(dir, "notes.txt");
			File.WriteAllText(notes, "not compressed");
			// Starts at -1 so an event that never fires fails the assert. The store holds a photo
			// and a text file, and the count expected is 1.
			int counted = -1;
			cml.OnSectionCounted += n => counted = n;

			CMLResultArgs r = cml.Process(Pst(Photo("photo.jpg"), notes), Path.Combine(dir, "out.pst"));

			Assert.Null(r.FatalException);
			Assert.Equal(1, counted);
			// The whole store must end up below 80% of its old size.
			Assert.True(r.NewFileLength < r.OldFileLength * 0.8);
			Assert.Equal(r.NewFileLength, new FileInfo(Path.Combine(dir, "out.pst")).Length);
		}

		[Fact]
		public void StopCompressionStopsAPstRun()
		{
			Initialise(false);
			int compressed = 0;
			// Setting StopCompression inside the first OnSectionCompressed ends the run before the
			// second photo. The result is marked canceled and compressed stays 1.
			cml.OnSectionCompressed += n => { compressed = n; cml.StopCompression = true; };

			CMLResultArgs r = cml.Process(Pst(Photo("a.jpg"), Photo("b.jpg")), Path.Combine(dir, "out.pst"));

			Assert.True(r.IsCanceled);
			Assert.Equal(1, compressed);
		}

		[Fact]
		public void StopCompressionFalseLeavesTheIdleFormatsWorking()
		{
			Initialise(false);
			// An explicit false before Process leaves the run compressing as normal.
			cml.StopCompression = false;

			CMLResultArgs r = cml.Process(Pst(Photo("photo.jpg")), Path.Combine(dir, "out.pst"));

			Assert.False(r.IsOriginal);
		}
	}
}
