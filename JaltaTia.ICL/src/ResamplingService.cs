using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;

namespace JaltaTia.ICL
{
	/// <summary>
	/// Resamples a bitmap to a new size. The method byte picks the interpolation: values of the
	/// System.Drawing InterpolationMode (1 to 7) are used as they are, any other value gives the
	/// highest quality bicubic filter.
	/// </summary>
	public class ResamplingService
	{
		private Bitmap input;
		private byte method;
		private Bitmap output;

		public ResamplingService(Bitmap input, byte method)
		{
			this.input = input;
			this.method = method;
		}

		public Bitmap Output
		{
			get { return output; }
		}

		public void Resample(int width, int height)
		{
			InterpolationMode mode = (method >= 1 && method <= 7) ? (InterpolationMode)method : InterpolationMode.HighQualityBicubic;
			output = new Bitmap(width, height, PixelFormat.Format32bppArgb);
			using (Graphics g = Graphics.FromImage(output))
			{
				g.InterpolationMode = mode;
				g.PixelOffsetMode = PixelOffsetMode.HighQuality;
				using (ImageAttributes attributes = new ImageAttributes())
				{
					// Tiling the edge pixels stops the filter blending the border with transparency.
					attributes.SetWrapMode(WrapMode.TileFlipXY);
					g.DrawImage(input, new Rectangle(0, 0, width, height), 0, 0, input.Width, input.Height, GraphicsUnit.Pixel, attributes);
				}
			}
		}
	}
}
