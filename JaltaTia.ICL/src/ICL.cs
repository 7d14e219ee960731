using System;
using System.Drawing;
using System.Collections;
using System.IO;
using ICSharpCode.SharpZipLib.GZip;

namespace JaltaTia.ICL
{
	/// <summary>
	/// The attribute's LinkDemand restricts direct callers of this class to assemblies signed with
	/// the matching strong-name public key; other callers fail when the call is linked.
	/// </summary>
	[System.Security.Permissions.StrongNameIdentityPermission(System.Security.Permissions.SecurityAction.LinkDemand,PublicKey="00240000048000009400000006020000002400005253413100040000010001002709CE6F2693CF0ACA86EBA8D7F92DF55F94923BBC620BCB365F8478CCA38305A65B21B9ECE9FA023D6746C0829C13F2F3623F5B15AC3473D71FD3518BBC6A2A69F1FE69A35C1CF643D50C575B51CF965C247566D6E3A7654F4901BFF8CE5139EC4BA0DC2DE772E5C0342E27A8B576633455B5D20F13FB9EA63A2E4D30C3F7CB")]
	public class ICL
    {
		/// <summary>
		/// If true, then write a compression log. The output is placed beside 
		/// the input image being processed.
		/// </summary>
		public static bool WriteCompressionLogs = false;

		private const float DPILowerLimit		= 1;
		private const float DPIUpperLimit		= 10000;

		/// <summary>
		/// Size in bytes, 50 KB, below which DontProcessSmallFiles keeps the original file
		/// untouched.
		/// </summary>
		private const long FileSizeLimit		= 51200;

		/// <summary>
		/// Images narrower or shorter than 25 pixels are rejected by LoadImageFromFile and come
		/// back as null.
		/// </summary>
		private const long ImageWidthLimit		= 25;
		private const long ImageHeightLimit		= 25;

		/// <summary>
		/// Guards Initialise so formatters are created and OneTimeInit runs only once until Dispose
		/// clears it.
		/// </summary>
		private static bool initialised			= false;
		private static ArrayList formats		= new ArrayList();
	    /// <summary>
	    /// Passed as a byte to ResamplingService to pick the interpolation method used when Process
	    /// resizes.
	    /// </summary>
	    public static int ResizeMethod          = 8;
		
		/// <summary>
		/// Gets information on all the image filters supported by ICL.
		/// </summary>
		public static IImageFormat[] Formats
		{
			get
			{
				// Returns a copy of the registered list; it is empty until Initialise has been
				// called.
				return (IImageFormat[])formats.ToArray(typeof(IImageFormat));
			}
		}

		/// <summary>
		/// Gets the current version of the assembly being used.
		/// </summary>
		public static string LibraryVersion
		{
			get { return System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString(); }
		}

		/// <summary>
		/// Unzips a file that was zipped by the WMZ format. Can be used as a utility function.
		/// </summary>
		/// <param name="filename">Path to .WMZ file.</param>
		/// <returns>Full path to .WMF file.</returns>
		public static string UnzipWMZFile(string filename)
		{
			string ext=Path.GetExtension(filename).ToLower();
			if(ext==".wmz" || ext==".emz")
			{
				// The decompressed file is written beside the input with .wmf for .wmz and .emf
				// for .emz, replacing the archive extension.
				string o=Path.GetDirectoryName(filename) + Path.DirectorySeparatorChar + Path.GetFileNameWithoutExtension(filename) + (ext==".wmz" ? ".wmf" : ".emf");
				// Create truncates a file of that name left from before, so no stale bytes remain
				// past the newly written data.
				FileStream output=new FileStream(o, FileMode.Create);
				FileStream input=new FileStream(filename, FileMode.Open, FileAccess.Read, FileShare.Read);
				
				GZipInputStream compress=new GZipInputStream(input);
				
				byte[] tmp=new byte[1024];
				// The loop stops as soon as the stream reports nothing available or a read returns
				// zero bytes.
				while(compress.Available>0)
				{
					int count=Math.Min(compress.Available, 1024);
					count=compress.Read(tmp, 0, count);
					if(count<=0)
						break;
					output.Write(tmp, 0, count);
				}
				output.Close(); input.Close(); compress.Close();
				return o;
			}
			else
				return filename;
		}

		/// <summary>
		/// Loads a .WMZ file into memory. Can be used as a utility function.
		/// </summary>
		/// <param name="filename">Path to .WMZ file</param>
		/// <returns>Bitmap instance</returns>
		public static System.Drawing.Bitmap LoadWMZFile(string filename)
		{
			int previousQuality=-1;
			IImageFormat format=GetImageFormatter(ImageFormatEnum.Wmz);
			return format.Load(filename, ref previousQuality, null);
		}

		/// <summary>
		/// Obtains a (.) based extension from a valid image format enumerator value. 
		/// Can be used as a utility function.
		/// </summary>
		/// <param name="format">A valid ImageFormatEnum value</param>
		/// <returns>A extension in the form .extension</returns>
		public static string GetExtensionFromFormat(ImageFormatEnum format)
		{
			IImageFormat f=GetImageFormatter(format);
			// The first entry in Extensions is treated as the canonical extension for a format and
			// is expected to include the leading dot.
			return f.Extensions[0];
		}

		/// <summary>
		/// Uses a non-(.) extension to obtain an associated image format enumerator. 
		/// Can be used as a utility function.
		/// </summary>
		/// <param name="extension">An extension in the form extension (no leading .)</param>
		/// <returns>An associated ImageFormatEnum</returns>
		public static ImageFormatEnum GetFormatFromExtension(string extension)
		{
			// Accepts both "jpg" and ".jpg"; the match against each registered extension ignores
			// case.
			if(extension.StartsWith("."))
				extension=extension.Substring(1);

			foreach(IImageFormat format in formats)
				foreach(string ext in format.Extensions)
					if(ext.ToLower()==extension.ToLower())
						return format.ImageFormat;
			
			// Throws rather than returning Unknown, so callers that check for Unknown never see it
			// from this path.
			throw new Exception("Extension unknown");
		}

		/// <summary>
		/// Uses a Web MIME type to find an associate image format enumerator. 
		/// Can be used as a utility function.
		/// </summary>
		/// <param name="mimeType">Valid MIME string</param>
		/// <returns>Associated ImageFormatEnum</returns>
		public static ImageFormatEnum GetFormatFromMimeType(string mimeType)
		{
			foreach(IImageFormat format in formats)
				if(mimeType.ToLower()==format.MimeType.ToLower())
					return format.ImageFormat;

			throw new Exception("Mime type unknown");
		}

		/// <summary>
		/// Uses a filename to find an associate image format enumerator based on 
		/// the known filters and location. Can be used as a utility function.
		/// </summary>
		/// <param name="filename">Filename with path</param>
		/// <returns>Associated ImageFormatEnum</returns>
		public static ImageFormatEnum GetFormatFromFilename(string filename)
		{
			return GetFormatFromExtension(Path.GetExtension(filename));
		}

		/// <summary>
		/// Gets the default ImageFormatInfo associated with a ImageFormatEnum. 
		/// Can be used as a utility function.
		/// </summary>
		/// <param name="type">Valid ImageFormatEnum value</param>
		/// <returns>Associated default ImageFormatInfo</returns>
		public static IImageFormat GetImageFormatter(ImageFormatEnum type)
		{
			foreach(IImageFormat format in formats)
				if(format.ImageFormat==type)
					return format;

			throw new Exception("Unknown format type");
		}

		/// <summary>
		/// Crops an image using the specified source. Can be used as a utility function.
		/// </summary>
		/// <param name="original">Source image</param>
		/// <param name="region">Cropping rectangle</param>
		/// <returns>New image containing the cropend part of the source image</returns>
		public static Image Crop(Image original, Rectangle region)
		{
			// stops fit issues for the drawImage procedure below
			if(region.X<0) region.X=0;
			// Clamping keeps the source rectangle inside the original; e.g. a 100 px wide image
			// cropped from X=80 with Width=50 gets Width 20.
			if(region.Width+region.X>original.Width) region.Width=original.Width-region.X;
			if(region.Y<0) region.Y=0;
			if(region.Height+region.Y>original.Height) region.Height=original.Height-region.Y;
		
			// The new bitmap has the clamped size and the source pixel format, or 32-bit ARGB for an
			// indexed source such as an 8-bit GIF, which Graphics cannot draw on; a region lying
			// wholly outside the image gives a zero or negative size here.
			Bitmap cropped=new Bitmap(region.Right-region.Left, region.Bottom-region.Top, (original.PixelFormat & System.Drawing.Imaging.PixelFormat.Indexed)!=0 ? System.Drawing.Imaging.PixelFormat.Format32bppArgb : original.PixelFormat);

			Graphics renderer=Graphics.FromImage(cropped);
			renderer.Clear(Color.Transparent); // new regions so ensure clear
			// Nearest neighbour with equal source and target sizes copies pixels without blending
			// edges.
			renderer.InterpolationMode=System.Drawing.Drawing2D.InterpolationMode.NearestNeighbor;
			renderer.DrawImage(original, new Rectangle(0, 0, cropped.Width, cropped.Height), region, GraphicsUnit.Pixel);
			renderer.Dispose();
			return cropped;
		}

		public static Image ResizeUsingDotNetTwo(Image original, Size newsize)
        {
            return new Bitmap(original,newsize);
		}
            /// <summary>
            /// Resizes an image. Can be used as a utility function.
            /// </summary>
            /// <param name="original">Source image</param>
            /// <param name="newsize">New size</param>
            /// <param name="resizeMethod">Method of interpolation</param>
            /// <returns>Resized image</returns>
            public static Image ResizeUsingLibrary(Image original, Size newsize, int resizeMethod)
            {
              // The cast requires the input to be a Bitmap; an Image of another type throws here.
              ResamplingService resize         = new ResamplingService((Bitmap)original, (byte) resizeMethod);
                 resize.Resample(newsize.Width, newsize.Height);
              return resize.Output;
            }

            public static Image ResizeUsingDotNet(Image original, Size newsize)
        {
            return new Bitmap(original,newsize);
        }

		/// <summary>
		/// Call this method before using the library in any way
		/// </summary>
		/// <param name="formatsList">An explicit list of all the formats wanted or leave empty
		/// for all formats to be loaded</param>
		public static void Initialise(params ImageFormatEnum[] formatsList)
		{
			if(initialised)
				return;
            
			initialised=true;

			// Initialise() passes null, which means every value of ImageFormatEnum; an empty array
			// registers no formats.
			if(formatsList==null)
				formatsList=(ImageFormatEnum[])Enum.GetValues(typeof(ImageFormatEnum));

			IImageFormat format;
			foreach(ImageFormatEnum act in formatsList)
			{
				format=null;
				switch(act)
				{
					case ImageFormatEnum.Jpeg2K: format=new ImageFormatJPEG2K(); break;
					case ImageFormatEnum.Jpeg: format=new ImageFormatJPEG(); break;
					case ImageFormatEnum.Bmp: format=new ImageFormatBMP(); break;
					case ImageFormatEnum.Gif: format=new ImageFormatGIF(); break;
					case ImageFormatEnum.Png: format=new ImageFormatPNG(); break;
					case ImageFormatEnum.Tiff: format=new ImageFormatTIFF(); break;
                    case ImageFormatEnum.Nef: format=new ImageFormatNEF(); break;
					case ImageFormatEnum.Wmz: format=new ImageFormatWMZ(); break;
					// Enum values without a formatter, such as Unknown, are skipped rather than
					// treated as errors.
					default: format=null; break;
				}
				if(format!=null)
				{
					// Each formatter is initialised before it becomes visible through the formats
					// list.
					format.OneTimeInit();
					formats.Add(format);
				}
			}
		}

		/// <summary>
		/// Use this method to load all image functionality
		/// </summary>
		public static void Initialise()
		{
			Initialise(null);
		}

		/// <summary>
		/// Use this method to de-initialise all image functionality
		/// </summary>
		public static void Dispose()
		{
			if(initialised)
				foreach(IImageFormat format in formats)
					format.OneTimeDispose();
			// The formats list is cleared, so a later Initialise registers a fresh set of
			// formatters.
			formats.Clear();
			initialised=false;
		}

		/// <summary>
		/// Test if a image has multiple frames
		/// </summary>
		/// <param name="image">Valid image</param>
		/// <returns>True if the image has more than one frame</returns>
		public static bool IsMultiFrame(Image image)
		{
			// Only the first frame dimension is checked, which covers pages in TIFF and time
			// frames in GIF.
			System.Drawing.Imaging.FrameDimension fd=new System.Drawing.Imaging.FrameDimension(image.FrameDimensionsList[0]);
			return image.GetFrameCount(fd)>1;
		}

		/// <summary>
		/// Gets the file size of a file in bytes
		/// </summary>
		private static int GetFileSize(string filename)
		{
			FileInfo fi=new FileInfo(filename);
			// The cast truncates lengths above int.MaxValue, about 2 GB.
			return (int)fi.Length;
		}

		/// <summary>
		/// Checks a bitmap for alpha channel transparancy 
		/// </summary>
		public static bool IsUsingAlphaChannel(Bitmap bm)
		{
			return IsUsingAlphaChannel(bm, 0.5F);
		}

		/// <summary>
		/// Checks a bitmap for alpha channel transparancy. Uses rate of pixels with transparancy to calculate
		/// if the bitmap is using alpha channel or not.
		/// </summary>
		/// <param name="threshold">Percentage of pixels with transparancy. Should be between 0.0F and 100.0F.</param>
		public unsafe static bool IsUsingAlphaChannel(Bitmap bm, float threshold)
		{
			if(bm==null)
				return false;

			// Only 32-bit formats with alpha are scanned; every other format is reported as having
			// no transparency.
			if(Image.GetPixelFormatSize(bm.PixelFormat)==32 &&
			   Image.IsAlphaPixelFormat(bm.PixelFormat))
			{
				// bitmap is using rgb + alpha so check it
				System.Drawing.Imaging.BitmapData bmData=
					bm.LockBits(new Rectangle(0, 0, bm.Width, bm.Height),
					System.Drawing.Imaging.ImageLockMode.ReadOnly,
					System.Drawing.Imaging.PixelFormat.Format32bppArgb);
	
				int pixelCount=bmData.Width*bmData.Height; // number of pixels in image
				// The threshold is a percentage, so 0.5 on a 1000x1000 image needs 5000 pixels
				// with alpha below 255.
				int thresholdPixels=(int)Math.Round((pixelCount/100.0F)*threshold); // how many pixel sneed to have transparancy for this image to be considered one with alpha channel transparancy

				bool lookingForNoPixel=false;
				int pixelNoCount=0;

				// do a quick check to see if the bitmap is definitely using a alpha channel, stop if it is
				for(int y=0; y<bmData.Height && !lookingForNoPixel; y++)
				{
					byte* row=(byte*)bmData.Scan0+(y*bmData.Stride);
					// Each pixel is four bytes in Format32bppArgb, with alpha as the fourth byte
					// in memory order.
					for(int x=0; x<bmData.Width*4 && !lookingForNoPixel; x+=4)
					{
						byte alpha=*(row+(x+3));
						if(alpha<255)
						{
							pixelNoCount++;
							// Stops scanning as soon as enough transparent pixels are found;
							// otherwise every pixel is visited.
							if(pixelNoCount>=thresholdPixels)
								lookingForNoPixel=true;
						}
					}
				}
				bm.UnlockBits(bmData);

				return lookingForNoPixel;
			}
			else
				return false;
		}

		/// <summary>
		/// Log failures are swallowed so that logging problems never stop an image from being
		/// processed.
		/// </summary>
		private static void StartCompressionLog(string imageFilename)
		{
			if(WriteCompressionLogs)
				try
				{
					compLogWriter=new StreamWriter(imageFilename+"_complog.txt");
				}
				catch
				{
				}
		}

		private static void EndCompressionLog()
		{
			if(WriteCompressionLogs && compLogWriter!=null)
				try
				{
					compLogWriter.Close();
					compLogWriter=null;
				}
				catch
				{
				}
		}

		private static void WriteToCompressionLog(string message)
		{
			if(WriteCompressionLogs && compLogWriter!=null)
				try
				{
					compLogWriter.WriteLine(DateTime.Now.ToString()+" : "+message);
				}
				catch
				{
				}
		}

		/// <summary>
		/// A single static writer means concurrent Process calls share one log and can close each
		/// other's writer.
		/// </summary>
		private static StreamWriter compLogWriter=null;

		private enum PreservationSettings
		{
			None=0,
			PreserveFormat=1,
			PreserveOriginalFile=2,
			CompressAsPNG=3
		}

		private static void AddWatermark(Image image)
		{
			bool cLargeLogo=false;
			// The large logo is used only when the image is at least 1653 by 360 pixels.
			if(image.Width>=1653 && image.Height>=360)
				cLargeLogo=true;

			// load logo
			Stream cIcon=System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream(
				cLargeLogo ? "JaltaTia.ICL.embedded_logo_large.jpg" : "JaltaTia.ICL.embedded_logo.jpg");
			if(cIcon==null)
				return;
			Bitmap cLogo=(Bitmap)Image.FromStream(cIcon);
			if(cLogo==null)
				return;

			// calculate bounds of new image size
			float cNewLogoWidth=cLogo.Width;
			// The logo is capped at half the image in each dimension independently, so its aspect
			// ratio can change.
			if(cNewLogoWidth>image.Width/2)
				cNewLogoWidth=image.Width/2;
			float cNewLogoHeight=cLogo.Height;
			if(cNewLogoHeight>image.Height/2)
				cNewLogoHeight=image.Height/2;

			// set drawing position
			float cAX=image.Width-cNewLogoWidth-1;
			float cAY=image.Height-cNewLogoHeight-1;

			// watermark
			Graphics cFilter=Graphics.FromImage(image);
			cFilter.DrawImage(cLogo, cAX, cAY, cNewLogoWidth, cNewLogoHeight);
			using(Pen cPen=new Pen(Color.Black))
				cFilter.DrawRectangle(cPen, cAX, cAY, cNewLogoWidth, cNewLogoHeight);

			cFilter.Dispose();
			cLogo.Dispose();
			cIcon.Close();
		}

		/// <summary>
		/// This function allows you to control the task processing which will be 
		/// performed, specifiy the loaded bitmap to use and the file names and 
		/// path for the processed file and a temp file which is required internally 
		/// to the routine.  Default processing is JPEG output, 
		/// highest quality and if the file size is larger than the original 
		/// the original is used instead with its extension changed with `Resized` set to false.
		/// </summary>
		/// <param name="tempPath">Directory to place temporary files (will automatically 
		/// create a directory if it doesn't exist)</param>
		/// <param name="image">Input image</param>
		/// <param name="inputFilename">Input full filename with extension</param>
		/// <param name="outputFilename">Output full filename with extension</param>
		/// <param name="args">Reference to processing instructions</param>
		/// <param name="rargs">Reference to results</param>
		public static void Process(string tempPath, Bitmap image, string inputFilename, string outputFilename, ref ProcessArgs args, ref ResultArgs rargs)
		{
			try
			{
				string current_tmp=string.Empty;
				string o=outputFilename;						// internal output variable
				// Resolved before the try block, so an unknown input extension throws out of
				// Process instead of being recorded in rargs.
				ImageFormatEnum inputFormatType=GetFormatFromFilename(inputFilename); // internal used for copy routines

				// see if we already know the compression rate
				int previousCompressionRate=-1;
				// The loader stores the previous compression quality in Tag; -1 means it is not
				// known.
				if(image!=null && image.Tag!=null && image.Tag is int)
					previousCompressionRate=(int)image.Tag;

				try
				{
					StartCompressionLog(inputFilename);
					WriteToCompressionLog("Begun processing of "+inputFilename+" to output "+outputFilename);

					// The temporary file takes the output's file name with a .temp extension
					// inside tempPath; tempPath is trimmed of a trailing separator only after this
					// line.
					current_tmp=tempPath+Path.DirectorySeparatorChar+Path.GetFileName(Path.ChangeExtension(o, ".temp"));

					PreservationSettings preservation=PreservationSettings.None;

					FileInfo file=new FileInfo(inputFilename);
					// A missing input file is also routed to PreserveOriginalFile; the File.Copy
					// below then throws and is caught as an error.
					if(!file.Exists || (args.DontProcessSmallFiles && file.Length<FileSizeLimit))
					{
						WriteToCompressionLog("File "+inputFilename+", is under limit, preserving original file");
						preservation=PreservationSettings.PreserveOriginalFile;
					}					
					else if (args.ImageFormat!=ImageFormatEnum.Jpeg && args.ImageFormat!=ImageFormatEnum.Jpeg2K && args.ImageFormat!=ImageFormatEnum.Png)					
					{
						WriteToCompressionLog("Output image format "+args.ImageFormat.ToString()+" not supported, use only JPEG or JPEG 2000");
						throw(new Exception("Only JPEG and JPEG2000 formats are supported"));
					}
					else
					{
						// sure there is a working folder
						if(tempPath.EndsWith(new string(Path.DirectorySeparatorChar, 1)))
							tempPath=tempPath.Substring(0, tempPath.Length-1);
						if(!Directory.Exists(tempPath))
							Directory.CreateDirectory(tempPath);

						// only care about image to be processed if it has ascociated filename, otherwise user
						// has supplied an open image
						bool bitmapUsingAlpha=false;

						if(image != null)
						{
							bitmapUsingAlpha=IsUsingAlphaChannel(image);
							WriteToCompressionLog("Successfully loaded "+inputFilename);
						}
						else
						{
							WriteToCompressionLog("Could not load "+inputFilename+", preserving original file");
							preservation=PreservationSettings.PreserveOriginalFile;
						}

						// If anything is wrong with the image or if it does not satisfy the
						// limit, keep it unchanged
						if(image!=null && args.PreserveMultiFrameImage && IsMultiFrame(image))
						{
							preservation=PreservationSettings.PreserveOriginalFile;
							WriteToCompressionLog("Multiple frames detected in input image, original file will be preserved");
						}
						else
						{
							if(image!=null && previousCompressionRate>-1)
								WriteToCompressionLog("Input image was previously compressed at a compression quality of "+previousCompressionRate);

							// A stored quality below the requested one means recompressing would
							// not improve on the existing file.
							if (image!=null && previousCompressionRate>-1 && previousCompressionRate<args.CompressionQuality)
							{
								preservation=PreservationSettings.PreserveOriginalFile;
								WriteToCompressionLog("Original file will be preserved as previous compression rate ("+previousCompressionRate+") is lower than than the requested one ("+args.CompressionQuality+")");
							}
							else
							{
								// Without PreserveAlphaChannel, a transparent image is still saved
								// as JPEG and loses its alpha.
								if(image!=null && args.PreserveAlphaChannel && args.ImageFormat==ImageFormatEnum.Jpeg)
								{
									// if transparency is being used don't bother using jpg compression, use other compression
									if(!bitmapUsingAlpha)
									{
										preservation=PreservationSettings.None;
										WriteToCompressionLog("Input image has alpha channel format but does not utilise alpha channel, saving as JPEG");
									}
									else
									{
										preservation=PreservationSettings.CompressAsPNG;
										WriteToCompressionLog("Alpha channel detected in input image, image will be saved as PNG");
									}
								}

								if(image!=null && args.ImageFormat==ImageFormatEnum.Jpeg2K)
								{
									// JPEG 2000 output falls back to JPEG when the final size,
									// resized or original, is under 30 pixels on either side.
									if((!args.Resize.IsEmpty && (args.Resize.Width<30 || args.Resize.Height<30))
										|| (args.Resize.IsEmpty && (image.Width<30 || image.Height<30)))
									{
										args.ImageFormat=ImageFormatEnum.Jpeg;

										WriteToCompressionLog("JPEG 2000 only can compress images larger than 30x30 pixels. JPEG compression will be used instead");
									}

									if((!args.Resize.IsEmpty && (args.Resize.Width>3072 || args.Resize.Height>3072))
										|| (args.Resize.IsEmpty && (image.Width>3072 || image.Height>3072)))
									{
										args.ImageFormat=ImageFormatEnum.Jpeg;
										WriteToCompressionLog("JPEG 2000 can only compress images smaller than 3072x3072 pixels. JPEG compression will be used instead");
									}
								}

								// Resize and crop are skipped for lossless output and for
								// preserved files; resizing happens before cropping, so the crop
								// rectangle is in resized pixels.
								if(image!=null && !args.IsLossless && preservation!=PreservationSettings.PreserveOriginalFile)
								{
									// if resize enabled reduce image to thumbnail
									if(!args.Resize.IsEmpty)
									{
										int oldWidth=image.Width;
										int oldHeight=image.Height;
										Bitmap thumb=(Bitmap)ResizeUsingLibrary(image, args.Resize, ResizeMethod);
										// The caller's bitmap is disposed here and replaced, so
										// the Bitmap passed to Process must not be used
										// afterwards.
										image.Dispose();
										image=thumb;
										image.SetResolution(72, 72);
										rargs.Resized=true;
										WriteToCompressionLog("Input image resized from "+oldWidth+"x"+oldHeight+" to "+args.Resize.Width+"x"+args.Resize.Height);
									}

									// if cropping enabled
									if(!args.Cropping.IsEmpty)
									{
										Bitmap cropped=(Bitmap)Crop(image,args.Cropping);
										image.Dispose();
										image=cropped;
										image.SetResolution(72, 72);
										rargs.Cropped=true;
										WriteToCompressionLog("Input image cropped at UL: "+args.Cropping.X+","+args.Cropping.Y+" BR: "+args.Cropping.Right+","+args.Cropping.Bottom);
									}
								}
							}
						}
					}

					// Need to add watermark?
					if(preservation!=PreservationSettings.PreserveOriginalFile && args.AddWatermark)
					{
						// Graphics cannot draw on an indexed image such as an 8-bit GIF, so the
						// watermark goes on a 32-bit copy at the same resolution.
						if((image.PixelFormat & System.Drawing.Imaging.PixelFormat.Indexed)!=0)
						{
							Bitmap copy=new Bitmap(image);
							copy.SetResolution(image.HorizontalResolution, image.VerticalResolution);
							image.Dispose();
							image=copy;
						}
						AddWatermark(image);
					}

					// if original is to be preserved, save with current format
					if(preservation==PreservationSettings.PreserveFormat)
					{
						try
						{
							if(image!=null)
							{
								SaveImageToFile(image, current_tmp, args.IsLossless, args.CompressionQuality, args.ImageDPI, args.WriteCompressionFactorInHeader, inputFormatType);

								rargs.OutputDPI=image.HorizontalResolution;
								image.Dispose(); image=null;
							}
						}
						catch
						{
							preservation=PreservationSettings.PreserveOriginalFile;
						}
						rargs.OutputFormat=inputFormatType;
					}
					else if(preservation==PreservationSettings.PreserveOriginalFile)
					{
						if(image != null)
						{
							rargs.OutputDPI=image.HorizontalResolution;
							image.Dispose();
						}
						image=null;
						// The original is copied into the temp path so the size comparison and
						// move below treat every outcome the same way.
						File.Copy(inputFilename, current_tmp, true);
						rargs.IsOriginal=true;
						rargs.OutputFormat=inputFormatType;
						WriteToCompressionLog("Input image copied across to destination successfully");
					}
					else if(preservation==PreservationSettings.CompressAsPNG)
					{
						// save 32bit image with alpha channel as PNG
						SaveImageToFile(image, current_tmp, args.IsLossless, args.CompressionQuality, args.ImageDPI, args.WriteCompressionFactorInHeader, ImageFormatEnum.Png);
						image.Dispose(); image=null;
						rargs.OutputFormat=ImageFormatEnum.Png;
						WriteToCompressionLog("Input image compressed as PNG successfully");
					}
					else if(preservation==PreservationSettings.None)
					{
						SaveImageToFile(image, current_tmp, args.IsLossless, args.CompressionQuality, args.ImageDPI, args.WriteCompressionFactorInHeader, args.ImageFormat);
						
						if(image!=null)
						{
							rargs.OutputDPI=image.HorizontalResolution;
							image.Dispose();
						}
						image=null;
						rargs.OutputFormat=args.ImageFormat;
						WriteToCompressionLog("Input image compressed successfully");
					}

					if(image!=null)
						image.Dispose();
				}
				catch(NotSupportedException n)
				{
					WriteToCompressionLog("Not supported expection caught: "+n.Message);
					rargs.ErrorException=n;
				}
				catch(ICLException n)
				{
					WriteToCompressionLog("ICL expection caught: "+n.Message);
					rargs.ErrorException=n;
				}
				catch(Exception n)
				{
					WriteToCompressionLog("Unspecified expection caught: "+n.Message);
					rargs.ErrorException=new ICLException("ICL", "Unspecified error", n);
				}

				if(rargs.ErrorException==null)
				{
					rargs.OldFileLength=GetFileSize(inputFilename);
					rargs.NewFileLength=GetFileSize(current_tmp);

					// see if the new image is larger than the old - if so use the original
					if(args.PreserveOriginalIfSmaller && rargs.NewFileLength>rargs.OldFileLength)
					{
						WriteToCompressionLog("Compressed file is larger than the original - original will be copied over instead");

						File.Delete(current_tmp);
						rargs.OutputFilename=Path.ChangeExtension(o, GetExtensionFromFormat(inputFormatType));

						// Copying a file onto itself is skipped when the output name equals the
						// input name, ignoring case.
						if(inputFilename.ToLower()!=rargs.OutputFilename.ToLower())
							try
							{
								File.Copy(inputFilename, rargs.OutputFilename, true);
								rargs.IsOriginal=true;
							}
							catch(Exception n)
							{
								rargs.ErrorException=new ICLException("ICL", "Unspecified error", n);
							}

						rargs.NewFileLength=rargs.OldFileLength;
						rargs.Resized=false;
					}
					else
					{
						string writeFilename=Path.ChangeExtension(o, GetExtensionFromFormat(rargs.OutputFormat));

						// File.Move fails if the target exists, so any earlier output with that
						// name is deleted first.
						if(File.Exists(writeFilename))
							File.Delete(writeFilename);

						File.Move(current_tmp, writeFilename);
						rargs.OutputFilename=writeFilename;

						// PNG output reports the resolution read back from the written file, or 72
						// if it cannot be loaded.
						if(rargs.OutputFormat==ImageFormatEnum.Png)
						{
							try
							{
								Bitmap b=LoadImageFromFile(rargs.OutputFilename);
								if(b!=null)
								{
									rargs.OutputDPI=b.HorizontalResolution;
									b.Dispose();
								}
								else
									rargs.OutputDPI=72;
								b=null;
							}
							catch
							{
								rargs.OutputDPI=72;
							}
						}
					}
				}
				else
				{
					// On error the original is copied to the output name with its own extension,
					// and the reduction reported is zero.
					rargs.OutputFilename=Path.ChangeExtension(o, Path.GetExtension(inputFilename));
					if(inputFilename.ToLower()!=rargs.OutputFilename.ToLower())
						try
						{
							File.Copy(inputFilename, rargs.OutputFilename, true);
							rargs.IsOriginal=true;
						}
						catch
						{
						}
					rargs.OldFileLength=GetFileSize(rargs.OutputFilename);
					rargs.NewFileLength=rargs.OldFileLength;
				}

				// Percentage saved; e.g. 200000 bytes reduced to 150000 gives 25. A zero-byte
				// original yields NaN or infinity.
				rargs.Reduction=(float)(rargs.OldFileLength-rargs.NewFileLength)/(float)rargs.OldFileLength*100;
			}
			finally
			{
				// Runs even when Process throws, so the log file handle is always closed.
				EndCompressionLog();
			}
		}

		/// <summary>
		/// This function allows you to control the task processing which will be 
		/// performed and file names and path for the processed file and a temp file 
		/// which is required internally to the routine. If no specific file format 
		/// is found, the image will be treated as the standard formats. Default
		/// processing is JPEG output, highest quality and if 
		/// the file size is larger than the original the original is used instead 
		/// with its extension changed with `Resized` set to false.
		/// </summary>
		/// <param name="tempPath">Directory to place temporary files (will automatically 
		/// create a directory if it doesn't exist)</param>
		/// <param name="inputFilename">Input full filename with extension</param>
		/// <param name="outputFilename">Output full filename with extension</param>
		/// <param name="args">Reference to processing instructions</param>
		/// <param name="rargs">Reference to results</param>
		public static void Process(string tempPath, string inputFilename, string outputFilename, ref ProcessArgs args, out ResultArgs rargs)
		{
			Bitmap image=null;
			rargs=new ResultArgs();
 
			// try to load - if no success ignore as not image file
			try
			{
				// Load failures are swallowed; a null image makes Process keep the original file.
				image=LoadImageFromFile(inputFilename);
			}
			catch(Exception)
			{
				image=null;
			}

			Process(tempPath, image, inputFilename, outputFilename, ref args, ref rargs);
		}

		/// <summary>
		/// This is a utility function that will ascertain the file format automatically and use 
		/// ICL to load the image. Use instead of Bitmap.FromFile since it allows a greater implementation
		/// of image format types.
		/// </summary>
		public static Bitmap LoadImageFromFile(string filename)
		{
			return LoadImageFromFile(filename, ImageFormatEnum.Unknown);
		}

		/// <summary>
		/// This is a utility function that will ascertain the file format automatically and use 
		/// ICL to load the image. Use instead of Bitmap.FromFile since it allows a greater implementation
		/// of image format types.
		/// </summary>
		/// <param name="filename">Physical location of file</param>
		/// <param name="format">ImageFormatInfo enumerated type hint</param>
		public static Bitmap LoadImageFromFile(string filename, ImageFormatEnum format)
		{
			if(format==ImageFormatEnum.Unknown)
				format=GetFormatFromFilename(filename);

			if(format==ImageFormatEnum.Unknown)
				throw new Exception("Could not determine input file format");

			IImageFormat f=GetImageFormatter(format);
			int previousQuality=-1;
			// The loader writes the previous compression quality here, which is kept in Tag
			// for Process to read.
			Bitmap image=f.Load(filename, ref previousQuality, new object[0]);
			if(image!=null)
			{
				image.Tag=previousQuality;
				// libgdiplus reports 0 DPI where the file gives no resolution, and for every BMP;
				// GDI+ reports its default of 96 DPI there.
				if(image.HorizontalResolution==0 || image.VerticalResolution==0)
					image.SetResolution(96, 96);
				// Resolutions of 1 DPI or less, above 10000 DPI, or sizes under 25 pixels make the
				// image unusable, and null is returned.
				if(image.HorizontalResolution<=DPILowerLimit || image.VerticalResolution<=DPILowerLimit)
				{
					image.Dispose();
					return null;
				}
				if(image.VerticalResolution>DPIUpperLimit || image.HorizontalResolution>DPIUpperLimit)
				{
					image.Dispose();
					return null;
				}
				if(image.Width<ImageWidthLimit || image.Height<ImageHeightLimit)
				{
					image.Dispose();
					return null;
				}
			}
			return image;
        }

        public static void SaveImageToFile(Bitmap image, string filename, bool lossless, int quality, int dpi, bool writeHeaderInfo)
        {
            SaveImageToFile(image, filename, lossless, quality, dpi, writeHeaderInfo, ImageFormatEnum.Unknown);
        }

		public static void SaveImageToFile(Bitmap image, string filename, bool lossless, int quality, int dpi, bool writeHeaderInfo, ImageFormatEnum format)
		{
			// A null image is silently ignored, so callers get no file and no error.
			if(image==null)
				return;
			if(format==ImageFormatEnum.Unknown)
				format=GetFormatFromFilename(filename);
			IImageFormat f=GetImageFormatter(format);
			f.Save(image, filename, lossless, quality, dpi, writeHeaderInfo, null);
		}
	}
}
