using System;
using System.Drawing;

namespace JaltaTia.ICL
{
	/// <summary>
	/// An image format filter that ICL registers in Initialise and looks up by enum, extension or
	/// MIME type.
	/// </summary>
	public interface IImageFormat
	{
		string MimeType { get; }
		string[] Extensions { get; }
		ImageFormatEnum ImageFormat { get; }
		string Description { get; }

		void OneTimeInit();
		void OneTimeDispose();

		void Save(Bitmap image, string outputFilename, bool lossless, int quality, int dpi, bool writeHeaderInfo, params object[] additional);
		Bitmap Load(string filename, ref int previousQuality, params object[] additional);
	}

	/// <summary>
	/// The image formats known to ICL. Emf and Wmf have no formatter and are skipped by Initialise.
	/// </summary>
	public enum ImageFormatEnum
	{
		Jpeg,
		Jpeg2K,
		Bmp,
		Gif,
		Png,
		Tiff,
		Wmz,
		Emf,
		Wmf,
		Nef,
		Unknown
	}

	/// <summary>
	/// Result codes of the native JPEG library.
	/// </summary>
	public enum JpegError
	{
		JPEGERROR_SUCCESS = 0,
		JPEGERROR_INVALIDKEY = 1,
		JPEGERROR_COULDNOTREADRGB = 2,
		JPEGERROR_COULDNOTWRITE = 3,
		JPEGERROR_OUTOFMEMORY = 4,
		JPEGERROR_INVALIDFORMAT = 5,
		JPEGERROR_UNKNOWN = 6
	}
}
