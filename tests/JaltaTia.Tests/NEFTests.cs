using System;
using System.Drawing;
using System.IO;
using System.Text;
using JaltaTia.ICL;
using Xunit;

namespace JaltaTia.Tests
{
	[Collection("ICL")]
	public class NEFTests
	{
		// The smallest TIFF that libraw decodes as a Nikon NEF: make, model, orientation and one
		// uncompressed 16-bit raw strip. Make "NIKON" lies at 98, model "D1" in its tag, the raw at 104.
		static string WriteNef(string dir, int width, int height, ushort orientation)
		{
			MemoryStream s = new MemoryStream();
			BinaryWriter w = new BinaryWriter(s);
			w.Write(Encoding.ASCII.GetBytes("II*\0"));
			w.Write(8);
			w.Write((ushort)7);
			uint[,] tags = { { 256, 3, 1, (uint)width }, { 257, 3, 1, (uint)height }, { 258, 3, 1, 16 },
				{ 271, 2, 6, 98 }, { 272, 2, 3, 0x3144 }, { 273, 4, 1, 104 }, { 274, 3, 1, orientation } };
			for (int i = 0; i < 7; i++)
			{
				w.Write((ushort)tags[i, 0]); w.Write((ushort)tags[i, 1]); w.Write(tags[i, 2]); w.Write(tags[i, 3]);
			}
			w.Write(0);
			w.Write(Encoding.ASCII.GetBytes("NIKON\0"));
			byte[] raw = new byte[width * height * 2];
			for (int i = 0; i < raw.Length / 2; i++)
				raw[i] = 255;	// the top half of the picture is white, the bottom half black
			w.Write(raw);
			string path = Path.Combine(dir, "raw.nef");
			File.WriteAllBytes(path, s.ToArray());
			return path;
		}

		static string NewDir()
		{
			string dir = Path.Combine(Path.GetTempPath(), "neftest" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(dir);
			return dir;
		}

		[Fact]
		public void ProcessTurnsNefIntoUprightJpeg()
		{
			ICL.ICL.Initialise();
			string dir = NewDir();
			// Orientation 6: the camera was turned clockwise, so the 40x30 raw is shown 30 wide and 40
			// high, its top on the right.
			string nef = WriteNef(dir, 40, 30, 6);
			ProcessArgs args = new ProcessArgs();
			args.PreserveOriginalIfSmaller = false;
			ResultArgs rargs;
			ICL.ICL.Process(Path.Combine(dir, "tmp"), nef, Path.Combine(dir, "out.jpg"), ref args, out rargs);
			Assert.Null(rargs.ErrorException);
			Assert.False(rargs.IsOriginal);
			using (Bitmap jpeg = new Bitmap(rargs.OutputFilename))
			{
				Assert.Equal(System.Drawing.Imaging.ImageFormat.Jpeg, jpeg.RawFormat);
				Assert.Equal(new Size(30, 40), jpeg.Size);
				Assert.True(jpeg.GetPixel(27, 20).GetBrightness() > 0.9 && jpeg.GetPixel(2, 20).GetBrightness() < 0.1);
			}
		}

		[Fact]
		public void FileThatIsNoNefRaisesIclException()
		{
			ICL.ICL.Initialise();
			string path = Path.Combine(NewDir(), "text.nef");
			File.WriteAllText(path, new string('x', 4000));
			ICLException e = Assert.ThrowsAny<ICLException>(() => ICL.ICL.LoadImageFromFile(path));
			Assert.Contains("NEF_OpenSession : Operation not supported", e.Message);
		}
	}
}
