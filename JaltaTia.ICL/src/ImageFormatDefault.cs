/*
 * Saves and loads images through GDI+ for any format whose derived class supplies the MIME type
 * and descriptive properties. Save uses that MIME type to pick one of the installed GDI+ encoders,
 * and Load decodes whatever GDI+ can read. Both methods pass ICLException through and wrap any
 * other exception in an ICLException.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;

namespace JaltaTia.ICL
{
	/// <summary>
	/// Summary description for ImageFormatDefault.
	/// </summary>
	internal abstract class ImageFormatDefault: IImageFormat {

		#region IImageFormat Members
		public abstract string MimeType {
			get;
		}

		public abstract string[] Extensions {
			get;
		}

		public abstract ImageFormatEnum ImageFormat {
			get;
		}

		public abstract string Description {
			get;
		}

		public ImageFormatDefault() {
		}

		public virtual void OneTimeInit() {
		}

		public virtual void OneTimeDispose() {
		}

			public virtual void Save( System.Drawing.Bitmap image, string outputFilename, bool lossless, int quality, int dpi, bool writeHeaderInfo,params object[] additional ) {
				try {
					EncoderParameters encoderParameters = null;
					// The derived class's MimeType is compared exactly against each installed
					// encoder, and the save is made with no encoder parameters.
					System.Drawing.Imaging.ImageCodecInfo encoderInfo = GetEncoderInfo(this.MimeType);
					image.Save(outputFilename, encoderInfo, encoderParameters);
				} catch (ICLException e) {
					throw e;
				} catch (Exception e) {
					throw new ICLException(".NET", "Unspecified error", e);
				}
			}

			public virtual Bitmap Load( string filename , ref int previousQuality ,params object[] additional) {
				try {
					// The whole file is copied into memory and closed before decoding, so the file
					// is not held open while the bitmap lives. The MemoryStream stays undisposed
					// because GDI+ needs the source stream for the bitmap's lifetime.
					System.IO.FileStream fs = System.IO.File.OpenRead(filename);
					byte[] b  = new byte[fs.Length];
					fs.Read(b, 0, b.Length);
					fs.Close();
					System.IO.MemoryStream ms = new System.IO.MemoryStream(b);
					return (Bitmap)System.Drawing.Image.FromStream(ms);
				} catch (ICLException e) {
					throw e;
				} catch (Exception e) {
					throw new ICLException(".NET", "Unspecified error", e);
				}
			}

			/// <summary>
			/// Gets the ImageCodecInfo for a given mimeType
			/// </summary>
		/// <param name="mimeType">Mime type</param>
		/// <returns>ImageCodecInfo</returns>
		private System.Drawing.Imaging.ImageCodecInfo GetEncoderInfo(string mimeType) {
                // Linear search with exact, case-sensitive string equality; null is returned when
                // no encoder matches.
                System.Drawing.Imaging.ImageCodecInfo[] encoders = System.Drawing.Imaging.ImageCodecInfo.GetImageEncoders();
				for (int i=0; i < encoders.Length; i++) {
					if (encoders[i].MimeType == mimeType) {
						return encoders[i];
					}
				}
				return null;
			}
		#endregion

	}
}
