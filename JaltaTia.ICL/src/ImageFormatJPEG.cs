/*
 * Writes JPEG files through a native library and loads them through GDI+, reading the file's
 * quality setting natively. Save locks the bitmap as 24-bit pixel rows and passes them straight to
 * JPEG_Save, then turns a non-success code into a JPEGException. Load decodes with GDI+, then
 * calls GetJpegQuality while a background watchdog thread stops that native read through
 * StopReadJPEGQuality if it runs about three minutes. Load and the watchdog coordinate only
 * through the three instance fields.
 */
using System;
using System.Runtime.InteropServices;
using System.Drawing;
using System.Drawing.Imaging;

namespace JaltaTia.ICL {
	/// <summary>
	/// Summary description for ImageFormatJPEG.
	/// </summary>
	internal class ImageFormatJPEG : IImageFormat {

		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		private delegate int MyGetJpegQualityDel([MarshalAs(UnmanagedType.LPStr)]
				string filename, out int quality );
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		private delegate int MyStopReadJPEGQualityDel( );
		/// <summary>
		/// blJpegLoaded tells the watchdog the quality read has finished, and blJpegLoadFailed
		/// tells Load the watchdog timed out. intJpegLoadCount numbers the Load calls so that an
		/// older watchdog quits once a newer call starts.
		/// </summary>
		private bool blJpegLoaded = false;
		private bool blJpegLoadFailed = false;
		private int intJpegLoadCount = 0;


			/// <summary>
			/// Takes raw pixel rows with their stride, writes the output file itself and returns a
			/// code that Save casts to JpegError.
			/// </summary>
			[DllImport( "JaltaTia.JPEGLibrary.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall, EntryPoint = "JPEG_Save", ExactSpelling = true )]
			private static extern unsafe Int32 JPEG_Save(
				Byte* inputdata
				,Int32 inputDataSize
				, Int32 width, Int32 height
				, Int32 stride
				, [MarshalAs( UnmanagedType.LPStr )] string strOutputJpeg
				, Int32 quality
				, Int32 intImageDPI
				, bool writeHeaderInfo
				, [MarshalAs( UnmanagedType.LPStr )] String strKey
			);

			/// <summary>
			/// Reports the quality of an existing JPEG file through its out parameter, which Load
			/// passes on as previousQuality.
			/// </summary>
			[DllImport("JaltaTia.JPEGLibrary.dll", CharSet = CharSet.Unicode,CallingConvention=CallingConvention.StdCall,EntryPoint = "GetJpegQuality",ExactSpelling = true)]
			private static extern int GetJpegQuality( [MarshalAs(UnmanagedType.LPStr)]
				string filename, out int quality );

			[DllImport("JaltaTia.JPEGLibrary.dll", CharSet = CharSet.Unicode,CallingConvention=CallingConvention.StdCall,EntryPoint = "StopReadJPEGQuality",ExactSpelling = true)]
			private static extern void StopReadJPEGQuality();

			#region Entry Points of Dll 
			[System.Runtime.InteropServices.DllImport("kernel32.dll")]
			public static extern IntPtr LoadLibrary(string dllToLoad);

			[System.Runtime.InteropServices.DllImport("kernel32.dll")]
			public static extern IntPtr GetProcAddress(IntPtr hModule, string procedureName);

			[System.Runtime.InteropServices.DllImport("kernel32.dll")]
			public static extern bool FreeLibrary(IntPtr hModule);

			#endregion
			#region IImageFormat Members
		    public ImageFormatJPEG( ) {

		    }

		    public string Description {
		        get { return "JPEG file"; }
		    }

		    public ImageFormatEnum ImageFormat {
		        get { return ImageFormatEnum.Jpeg; }
		    }

		    public string MimeType {
		        get { return "image/jpeg"; }
		    }

		    public string[] Extensions {
			    get {
				    // A new array is built on every call, so a caller that changes it affects no
				    // one else.
				    string[] res = new string[2];
				    res[0] = "jpg";
				    res[1] = "jpeg";
				    return res;
			    }
		    }

		    public void OneTimeInit() {
		    }

		    public void OneTimeDispose() {
		    }

		    /// <summary>
		    /// Gets the ImageCodecInfo for a given mimeType
		    /// </summary>
		    /// <param name="mimeType">Mime type</param>
		    /// <returns>ImageCodecInfo</returns>
		    private System.Drawing.Imaging.ImageCodecInfo GetEncoderInfo(string mimeType) {
			    System.Drawing.Imaging.ImageCodecInfo[] encoders = System.Drawing.Imaging.ImageCodecInfo.GetImageEncoders();
			    for (int i = 0; i < encoders.Length; i++) {
				    if (encoders[i].MimeType == mimeType) {
					    return encoders[i];
				    }
			    }
			    return null;
		    }

		    unsafe public void Save(Bitmap image, string outputFilename, bool lossless, int quality, int dpi, bool writeHeaderInfo, params object[] additional) {
			    JpegError err = JpegError.JPEGERROR_SUCCESS;
			    try {
				    long lLen = 8361849274519;
				    // LockBits converts the image to 24 bits per pixel if it is in another format.
				    // Each row is padded to a multiple of 4 bytes, so a width of 101 gives 303
				    // bytes of pixels and a stride of 304.
				    System.Drawing.Imaging.BitmapData bmpData = image.LockBits(new System.Drawing.Rectangle(0, 0, image.Width, image.Height),
					    System.Drawing.Imaging.ImageLockMode.ReadOnly, System.Drawing.Imaging.PixelFormat.Format24bppRgb);
				    // Every failure of the native call becomes an error code here, so execution
				    // still reaches UnlockBits after a successful lock.
				    try {
					    // The buffer size counts the row padding. For example, a stride of 304 and
					    // a height of 10 gives 3040 bytes.
					    err = (JpegError)JPEG_Save((Byte*)bmpData.Scan0, bmpData.Stride * bmpData.Height,
						    bmpData.Width, bmpData.Height, bmpData.Stride, outputFilename, quality, dpi,
						    writeHeaderInfo, lLen.ToString());
				    } catch (OutOfMemoryException) {
					    err = JpegError.JPEGERROR_OUTOFMEMORY;
				    } catch {
					    err = JpegError.JPEGERROR_UNKNOWN;
				    }
				    image.UnlockBits(bmpData);
			    } catch (Exception ex) {
				    // Only failures outside the native call land here, such as LockBits rejecting
				    // the image.
				    throw new JPEGException(JpegError.JPEGERROR_UNKNOWN, "JPEG_Save", ex);
			    }
			    // This check sits outside the try, so the JPEGException carrying the native code
			    // is not wrapped again as unknown.
			    if (err != JpegError.JPEGERROR_SUCCESS) {
				    throw new JPEGException(err, "JPEG_Save");
			    }
		    }

            public Bitmap Load(string filename, ref int previousQuality, params object[] additional)
            {
                try {
                    System.IO.FileStream fs = System.IO.File.OpenRead(filename);
                    byte[] b = new byte[fs.Length];
                    fs.Read(b, 0, b.Length);
                    fs.Close();
                    System.IO.MemoryStream ms = new System.IO.MemoryStream(b);
                    // The image is decoded before the quality read, so a file GDI+ cannot decode
                    // fails without starting the watchdog.
                    Bitmap image = (Bitmap)System.Drawing.Image.FromStream(ms);
                    // Both flags are reset before the watchdog starts, and the watchdog gets the
                    // number of this call, so an earlier call's watchdog ends instead of stopping
                    // or failing this one. They are instance fields, so concurrent Load calls on
                    // one instance share them.
                    blJpegLoaded = false;
                    blJpegLoadFailed = false;
                    // As a background thread, the watchdog does not keep the process alive. Its
                    // raised priority lets it run on time while the native read is busy.
                    System.Threading.Thread th1 = new System.Threading.Thread(AbortJPEGQualityIfNeeded);
                    th1.Name = "GetJpegQualty AbortThread";
                    th1.IsBackground = true;
                    th1.Priority = System.Threading.ThreadPriority.AboveNormal;
                    // The count is pre-incremented, so the first Load passes 1 and the field
                    // already holds the value the watchdog compares against.
                    th1.Start(++intJpegLoadCount);
                    GetJpegQuality(filename, out previousQuality);
                    // Only the watchdog sets this flag, after its time limit, once it has asked
                    // the native read to stop.
                    if (blJpegLoadFailed)
                        throw new Exception("Failed to process image within 30 Minutes");
                    // Setting this flag ends the watchdog within about 100 ms.
                    blJpegLoaded = true;

                    return image;
                } catch (ICLException e) {
                    throw e;
                } catch (Exception e) {
                    // Decode, file and timeout failures other than ICLException are reported as an
                    // invalid-format JPEGException.
                    throw new JPEGException(JpegError.JPEGERROR_INVALIDFORMAT, "JPEG_Load", e);
                }
            }
            #endregion

            /// <summary>
            /// This thread aborts the Jpeg quality reading after 3 minutes.
            /// </summary>
            private void AbortJPEGQualityIfNeeded(object loadNumber)
            {
                DateTime beginTime;
                TimeSpan waitTimeSpan;
                // The 10000 ms are split into 100 sleeps of 100 ms each, so the elapsed time is
                // checked about every 10 seconds.
                float waitTime = 10000;
                beginTime = DateTime.UtcNow;
                while (!blJpegLoaded && (int)loadNumber == intJpegLoadCount) {
                    waitTimeSpan = DateTime.UtcNow.Subtract(beginTime);
                    // With checks about 10 seconds apart, the stop fires somewhere between 3:00
                    // and roughly 3:10 after the watchdog starts.
                    if (waitTimeSpan.Minutes >= 3) {
                        blJpegLoadFailed = true;
                        StopReadJPEGQuality();
                        return;
                    }
                    // Checking before every 100 ms sleep lets the thread exit soon after Load
                    // finishes or a newer Load begins.
                    for (int i = 0; i < 100; i++) {
                        if (blJpegLoaded || (int)loadNumber != intJpegLoadCount)
                            return;
                        int wait = (int)(waitTime / 100);
                        System.Threading.Thread.Sleep(wait);
                    }
                }
                return;
            }
        }
}
