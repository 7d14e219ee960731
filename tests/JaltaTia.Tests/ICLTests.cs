/*
 * Tests the static image library on generated pictures: Process with various ProcessArgs, loading
 * through a formatter, WMZ unzipping, and re-initialising with a subset of formats. MakePhoto and
 * SaveJpeg are also used by other test classes to build inputs. ICL is static, so each constructor
 * calls Initialise, and the format test restores the full set in finally.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using JaltaTia.ICL;
using Xunit;

namespace JaltaTia.Tests
{
	public class ICLTests : IDisposable
	{
		private readonly string dir = Path.Combine(Path.GetTempPath(), "icl-" + Guid.NewGuid().ToString("N"));

		public ICLTests()
		{
			Directory.CreateDirectory(dir);
			ICL.ICL.Initialise();
		}

		public void Dispose()
		{
			Directory.Delete(dir, true);
		}

		/// <summary>A photo-like picture: smooth gradients with grain, as a camera gives.</summary>
		internal static Bitmap MakePhoto(int width, int height, bool alpha = false)
		{
			// A fixed seed of 7 means every call with the same size gives the same pixels.
			Bitmap b = new Bitmap(width, height, alpha ? PixelFormat.Format32bppArgb : PixelFormat.Format24bppRgb);
			b.SetResolution(72, 72);
			Random r = new Random(7);
			BitmapData d = b.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.WriteOnly, b.PixelFormat);
			int bpp = alpha ? 4 : 3;
			byte[] row = new byte[d.Stride];
			for (int y = 0; y < height; y++)
			{
				for (int x = 0; x < width; x++)
				{
					// Random.Next excludes its upper bound, so the noise n is -12 to 11. Each
					// channel is clamped to 0..255. For example, at x=0, y=0 and n=0 the three
					// bytes are 128, 0 and 0.
					int n = r.Next(-12, 12);
					row[x * bpp] = (byte)Math.Max(0, Math.Min(255, 128 + 100 * Math.Sin(x / 90.0) + n));
					row[x * bpp + 1] = (byte)Math.Max(0, Math.Min(255, y * 255 / height + n));
					row[x * bpp + 2] = (byte)Math.Max(0, Math.Min(255, (x + y) * 255 / (width + height) + n));
					if (alpha)
						row[x * bpp + 3] = (byte)(x < width / 2 ? 60 : 255);
				}
				// Copies the whole stride for each row; padding bytes stay zero.
				System.Runtime.InteropServices.Marshal.Copy(row, 0, d.Scan0 + y * d.Stride, d.Stride);
			}
			b.UnlockBits(d);
			return b;
		}

		/// <summary>Saved through ICL's own JPEG library, which keeps the resolution (libgdiplus writes none).</summary>
		internal static string SaveJpeg(Bitmap b, string path, int quality)
		{
			// Called here as well so the helper works when used from another test class.
			ICL.ICL.Initialise();
			ICL.ICL.SaveImageToFile(b, path, false, quality, 72, false, ImageFormatEnum.Jpeg);
			return path;
		}

		private ResultArgs Process(string input, ProcessArgs args)
		{
			ResultArgs result;
			// Uses a tmp subfolder as temp and writes "out" plus the input's extension. args is
			// passed by ref.
			ICL.ICL.Process(Path.Combine(dir, "tmp"), input, Path.Combine(dir, "out" + Path.GetExtension(input)), ref args, out result);
			return result;
		}

		[Fact]
		public void PhotoIsRecompressedSmallerAtTheLowerQuality()
		{
			string input = SaveJpeg(MakePhoto(1600, 1200), Path.Combine(dir, "photo.jpg"), 95);
			ResultArgs r = Process(input, new ProcessArgs { CompressionQuality = 60 });

			Assert.Null(r.ErrorException);
			Assert.False(r.IsOriginal);
			Assert.Equal(ImageFormatEnum.Jpeg, r.OutputFormat);
			Assert.True(r.NewFileLength < r.OldFileLength);
			Assert.True(r.Reduction > 0);
			int quality = -1;
			using (Bitmap b = ICL.ICL.GetImageFormatter(ImageFormatEnum.Jpeg).Load(r.OutputFilename, ref quality))
				Assert.Equal(new Size(1600, 1200), b.Size);
			// The quality read back from the output must be within 3 of the requested 60.
			Assert.InRange(quality, 57, 63);
		}

		[Fact]
		public void PicturesWithoutResolutionAreCompressed()
		{
			// libgdiplus writes no density unit in a JPEG, and reads 0 DPI from it and from every BMP.
			foreach (ImageFormat format in new[] { ImageFormat.Jpeg, ImageFormat.Bmp })
			{
				string input = Path.Combine(dir, "nodpi." + format.ToString().ToLower());
				// Saved through System.Drawing rather than SaveJpeg, so the file carries no
				// resolution.
				MakePhoto(800, 600).Save(input, format);
				ResultArgs r = Process(input, new ProcessArgs { CompressionQuality = 60 });

				Assert.False(r.IsOriginal);
				Assert.Equal(ImageFormatEnum.Jpeg, r.OutputFormat);
				Assert.True(r.NewFileLength < r.OldFileLength);
			}
		}

		[Fact]
		public void ImageWithRealAlphaIsKeptAsPng()
		{
			string input = Path.Combine(dir, "alpha.png");
			MakePhoto(400, 300, true).Save(input, ImageFormat.Png);
			// With PreserveOriginalIfSmaller false, the output is written even if larger. It stays
			// PNG and keeps alpha 60 in the left half.
			ResultArgs r = Process(input, new ProcessArgs { CompressionQuality = 60, PreserveOriginalIfSmaller = false });

			Assert.Null(r.ErrorException);
			Assert.Equal(ImageFormatEnum.Png, r.OutputFormat);
			using (Bitmap b = new Bitmap(r.OutputFilename))
				Assert.Equal(60, b.GetPixel(10, 10).A);
		}

		[Fact]
		public void ResizeGivesTheRequestedSize()
		{
			string input = SaveJpeg(MakePhoto(800, 600), Path.Combine(dir, "big.jpg"), 95);
			// 800x600 to 200x150 keeps the 4:3 shape.
			ResultArgs r = Process(input, new ProcessArgs { CompressionQuality = 80, Resize = new Size(200, 150) });

			Assert.True(r.Resized);
			using (Bitmap b = new Bitmap(r.OutputFilename))
				Assert.Equal(new Size(200, 150), b.Size);
		}

		[Fact]
		public void OriginalIsKeptWhenTheResultWouldBeLarger()
		{
			// A quality-20 source re-encoded at 100 would grow, so the original is copied byte for
			// byte and both lengths match.
			string input = SaveJpeg(MakePhoto(400, 300), Path.Combine(dir, "low.jpg"), 20);
			ResultArgs r = Process(input, new ProcessArgs { CompressionQuality = 100, PreserveOriginalIfSmaller = true });

			Assert.True(r.IsOriginal);
			Assert.Equal(r.OldFileLength, r.NewFileLength);
			Assert.Equal(File.ReadAllBytes(input), File.ReadAllBytes(r.OutputFilename));
		}

		[Fact]
		public void IndexedGifIsCroppedAndWatermarked()
		{
			string input = Path.Combine(dir, "indexed.gif");
			MakePhoto(400, 300).Save(input, ImageFormat.Gif);
			// Two runs on the same GIF. One crops a 200x100 area at (10, 20); the other watermarks
			// and keeps 400x300. The expected size follows AddWatermark.
			foreach (ProcessArgs args in new[] { new ProcessArgs { Cropping = new Rectangle(10, 20, 200, 100) }, new ProcessArgs { AddWatermark = true } })
			{
				args.CompressionQuality = 60;
				args.PreserveOriginalIfSmaller = false;
				ResultArgs r = Process(input, args);

				Assert.Null(r.ErrorException);
				Assert.False(r.IsOriginal);
				using (Bitmap b = new Bitmap(r.OutputFilename))
					Assert.Equal(args.AddWatermark ? new Size(400, 300) : new Size(200, 100), b.Size);
			}
		}

		[Fact]
		public void UnzippingOverALongerMetafileLeavesOnlyTheNewBytes()
		{
			string wmz = Path.Combine(dir, "drawing.wmz");
			using (FileStream f = File.Create(wmz))
			using (System.IO.Compression.GZipStream z = new System.IO.Compression.GZipStream(f, System.IO.Compression.CompressionMode.Compress))
				z.Write(new byte[] { 1, 2, 3 }, 0, 3);
			// A longer, 100-byte drawing.wmf is placed beside the archive. The returned file must
			// hold exactly the 3 unpacked bytes, with none of the old tail.
			File.WriteAllBytes(Path.Combine(dir, "drawing.wmf"), new byte[100]);

			Assert.Equal(new byte[] { 1, 2, 3 }, File.ReadAllBytes(ICL.ICL.UnzipWMZFile(wmz)));
		}

		[Fact]
		public void InitialiseAfterDisposeRegistersOnlyTheAskedFormats()
		{
			try
			{
				ICL.ICL.Dispose();
				ICL.ICL.Initialise(ImageFormatEnum.Png);
				// After Dispose, Initialise with one format leaves only Png in Formats.
				Assert.Equal(new[] { ImageFormatEnum.Png }, Array.ConvertAll(ICL.ICL.Formats, f => f.ImageFormat));
			}
			finally
			{
				// Restores all formats for the other tests.
				ICL.ICL.Dispose();
				ICL.ICL.Initialise();
			}
		}

		[Fact]
		public void UnknownExtensionThrows()
		{
			string input = Path.Combine(dir, "notes.xyz");
			File.WriteAllText(input, "not a picture");
			ProcessArgs args = new ProcessArgs();
			ResultArgs result;
			// Process throws a plain Exception with exactly this message.
			Exception e = Assert.Throws<Exception>(() => ICL.ICL.Process(dir, input, input + ".out", ref args, out result));
			Assert.Equal("Extension unknown", e.Message);
		}
	}
}
