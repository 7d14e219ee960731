/*
 * Declares three formatters, each naming its format, MIME type and extensions. The PNG and JPEG
 * 2000 ones inherit saving and loading from ImageFormatDefault; the WMZ one refuses to save and
 * loads by unpacking to a metafile, rendering it to a bitmap and deleting the unpacked copy.
 */
using System;
using System.Drawing;
using System.IO;
using ICSharpCode.SharpZipLib.GZip;

namespace JaltaTia.ICL
{
	internal class ImageFormatPNG : ImageFormatDefault
	{
		public override string Description
		{
			get { return "Portable network graphics file"; }
		}

		public override ImageFormatEnum ImageFormat
		{
			get { return ImageFormatEnum.Png; }
		}

		public override string MimeType
		{
			get { return "image/png"; }
		}

		public override string[] Extensions
		{
			get { return new string[] { "png" }; }
		}
	}

	/// <summary>
	/// JPEG 2000 has no codec here: Save fails into an ICLException and Load cannot read it.
	/// </summary>
	internal class ImageFormatJPEG2K : ImageFormatDefault
	{
		public override string Description
		{
			get { return "JPEG 2000 file"; }
		}

		public override ImageFormatEnum ImageFormat
		{
			get { return ImageFormatEnum.Jpeg2K; }
		}

		public override string MimeType
		{
			get { return "image/jp2"; }
		}

		public override string[] Extensions
		{
			get { return new string[] { "jp2", "j2k" }; }
		}
	}

	/// <summary>
	/// Gzipped Windows and enhanced metafiles (.wmz and .emz), read through ICL.UnzipWMZFile.
	/// </summary>
	internal class ImageFormatWMZ : ImageFormatDefault
	{
		public override string Description
		{
			get { return "Compressed Windows metafile"; }
		}

		public override ImageFormatEnum ImageFormat
		{
			get { return ImageFormatEnum.Wmz; }
		}

		public override string MimeType
		{
			get { return "image/x-wmz"; }
		}

		public override string[] Extensions
		{
			get { return new string[] { "wmz", "emz" }; }
		}

		public override void Save(Bitmap image, string outputFilename, bool lossless, int quality, int dpi, bool writeHeaderInfo, params object[] additional)
		{
			throw new NotSupportedException("Save function for WMZ files not supported");
		}

		public override Bitmap Load(string filename, ref int previousQuality, params object[] additional)
		{
			// The finally block takes a returned path equal to filename to mean no separate
			// unpacked copy was made.
			string metafile = ICL.UnzipWMZFile(filename);
			try
			{
				// Image.FromFile keeps the file open until disposed, so the pixels are copied into
				// a new Bitmap before the file is deleted.
				using (Image image = Image.FromFile(metafile))
					return new Bitmap(image);
			}
			catch (Exception e)
			{
				// Failures while reading the metafile become an ICLException with Source ".NET";
				// failures in unpacking are not wrapped here.
				throw new ICLException(".NET", "Unspecified error", e);
			}
			finally
			{
				// A separate unpacked file is deleted whether the load worked or not.
				if (metafile != filename)
					File.Delete(metafile);
			}
		}
	}
}
