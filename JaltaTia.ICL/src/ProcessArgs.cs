using System;
using System.Drawing;

namespace JaltaTia.ICL
{
	/// <summary>
	/// Processing instructions for ICL.Process. Default processing is JPEG output at the highest
	/// quality, keeping the original when the result would be larger.
	/// </summary>
	public class ProcessArgs
	{
		public ImageFormatEnum ImageFormat = ImageFormatEnum.Jpeg;
		public int CompressionQuality = 100;
		public int ImageDPI = 72;
		public bool IsLossless = false;
		public Size Resize = Size.Empty;
		public Rectangle Cropping = Rectangle.Empty;
		public bool AddWatermark = false;
		public bool PreserveOriginalIfSmaller = true;
		public bool PreserveMultiFrameImage = true;
		public bool PreserveAlphaChannel = true;
		public bool DontProcessSmallFiles = false;
		public bool WriteCompressionFactorInHeader = false;
	}

	/// <summary>
	/// Results of ICL.Process.
	/// </summary>
	public class ResultArgs
	{
		public string OutputFilename = string.Empty;
		public ImageFormatEnum OutputFormat = ImageFormatEnum.Unknown;
		public float OutputDPI = 0;
		public long OldFileLength = 0;
		public long NewFileLength = 0;
		public float Reduction = 0;
		public bool Resized = false;
		public bool Cropped = false;
		public bool IsOriginal = false;
		public Exception ErrorException = null;
	}
}
