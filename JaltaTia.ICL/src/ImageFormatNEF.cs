/*
 * Registers image formats: NEF files are decoded by a native library, while BMP, GIF and TIFF only
 * supply their metadata on top of ImageFormatDefault. The native side works in sessions, so
 * OneTimeInit must run first; Load then opens a session, reads the dimensions, decodes into a
 * locked bitmap buffer, closes the session and applies the reported orientation. A nonzero native
 * result becomes a NEFException carrying that code, and any other failure is wrapped with code 12.
 * JPEGException turns JpegError codes into readable messages in the same ICLException family.
 */
using System;
using System.Runtime.InteropServices;
using System.IO;
using System.Reflection;
using System.Drawing;
using System.Drawing.Imaging;

namespace JaltaTia.ICL
{
    /// <summary>
    /// Handles the NEF format by calling the native JaltaTia.NEFLibrary.dll. OneTimeInit must run
    /// before Load.
    /// </summary>
    internal class ImageFormatNEF : IImageFormat
    {
        /// <summary>
        /// Passed as the third argument to NEF_OneTimeInit.
        /// </summary>
        private const string NefLibraryKey = "NEF_LIBRARY_KEY_PLACEHOLDER";

        /// <summary>
        /// All entry points return 0 on success, and every caller here treats any other value as an
        /// error code.
        /// </summary>
        [DllImport("JaltaTia.NEFLibrary.dll", ExactSpelling = true, CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
        private unsafe static extern int NEF_Load(uint sessionId, byte* outputData, int outputDataSize, int* orientation);
        [DllImport("JaltaTia.NEFLibrary.dll", ExactSpelling = true, CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
        private unsafe static extern int NEF_GetImageInfo(uint sessionId, uint* width, uint* height);
        [DllImport("JaltaTia.NEFLibrary.dll", ExactSpelling = true, CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
        private static extern int NEF_CloseSession(uint sessionId);
        [DllImport("JaltaTia.NEFLibrary.dll", ExactSpelling = true, CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
        private unsafe static extern int NEF_OpenSession([MarshalAs(UnmanagedType.LPStr)] string filename, uint* sessionId);
        [DllImport("JaltaTia.NEFLibrary.dll", ExactSpelling = true, CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
        private static extern int NEF_OneTimeInit([MarshalAs(UnmanagedType.LPStr)] string libdir, [MarshalAs(UnmanagedType.LPStr)] string tempFilePath, [MarshalAs(UnmanagedType.LPStr)] string key);
        [DllImport("JaltaTia.NEFLibrary.dll", ExactSpelling = true, CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
        private static extern int NEF_OneTimeDispose();

        #region IImageFormat Members

        public string Description
        {
            get { return "Nikon RAW File"; }
        }

        public ImageFormatEnum ImageFormat
        {
            get { return ImageFormatEnum.Nef; }
        }

        public string MimeType
        {
            get { return "image/nef"; }
        }

        public string[] Extensions
        {
            // Builds a new array on each call, so a caller changing it does not affect later
            // calls.
            get { return new string[] { "nef" }; }
        }

        public void OneTimeInit()
        {
            try
            {
                String key = NefLibraryKey;
                // The native library gets the "external_dll" folder beside this assembly, with a
                // trailing separator added to the directory path.
                String assemblyLocation = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\external_dll\\";
                // GetTempFileName creates an empty file on disk and returns its path, which the
                // library receives for its own use.
                String tempFile = System.IO.Path.GetTempFileName();
                int result = ImageFormatNEF.NEF_OneTimeInit(assemblyLocation, tempFile, key);
                if (result != 0)
                {
                    throw new NEFException(result, "NEF_OneTimeInit");
                }
            }
            catch (ICLException e)
            {
                throw e;
            }
            catch (Exception e)
            {
                // Code 12 is the shared code for any non-ICL failure in this class, including a
                // missing DLL or a failed temp-file creation.
                throw new NEFException(12, "NEF_OneTimeInit", e);
            }
        }

        public void OneTimeDispose()
        {
            try
            {
                // The native return value is ignored here, so only managed exceptions can make
                // OneTimeDispose fail.
                ImageFormatNEF.NEF_OneTimeDispose();
            }
            catch (ICLException e)
            {
                throw e;
            }
            catch (Exception e)
            {
                throw new NEFException(12, "NEF_OneTimeDispose", e);
            }
        }

        public void Save(Bitmap image, String outputFilename, bool lossless, int quality, int dpi,
                         bool writeHeaderInfo, params object[] additional)
        {
            // NEF is read-only in this library; every call throws, whatever the arguments.
            throw new NotSupportedException("Save function for NEF files not supported");
        }
        public unsafe Bitmap Load(String filename, ref int previousQuality, params object[] additional)
        {
            try
            {
                int orientation = 0;
                uint width = 0, height = 0;
                uint sessionId = 0;
                int result = 0;

                // The session id filled in here must reach NEF_CloseSession on every path after a
                // successful open.
                result = ImageFormatNEF.NEF_OpenSession(filename, &sessionId);
                if (result != 0)
                {
                    throw new NEFException(result, "NEF_OpenSession");
                }

                result = ImageFormatNEF.NEF_GetImageInfo(sessionId, &width, &height);
                if (result != 0)
                {
                    // The session is already open, so it is closed before throwing.
                    ImageFormatNEF.NEF_CloseSession(sessionId);
                    throw new NEFException(result, "NEF_GetImageInfo");
                }

                // The bitmap is sized from the native dimensions, so a width or height too large
                // for int will overflow in these casts.
                Bitmap b = new Bitmap((int)width, (int)height, PixelFormat.Format24bppRgb);
                // WriteOnly lock: the native decoder fills the pixel memory directly and nothing
                // is read from it first.
                BitmapData data = b.LockBits(new Rectangle(0, 0, (int)width, (int)height), ImageLockMode.WriteOnly, PixelFormat.Format24bppRgb);

                // The buffer size accounts for row padding: GDI+ rounds each row up to a multiple
                // of 4 bytes, so a 3 by 2 image has 9 data bytes per row, a stride of 12, and 24
                // bytes in all.
                result = ImageFormatNEF.NEF_Load(sessionId, (byte*)data.Scan0, data.Height * data.Stride, &orientation);
                if (result != 0)
                {
                    // Bits must be unlocked before the bitmap is disposed, and the session closed
                    // as well, before the error is raised.
                    b.UnlockBits(data);
                    b.Dispose();
                    ImageFormatNEF.NEF_CloseSession(sessionId);
                    throw new NEFException(result, "NEF_Load");
                }

                result = ImageFormatNEF.NEF_CloseSession(sessionId);
                if (result != 0)
                {
                    throw new NEFException(result, "NEF_CloseSession");
                }
                // The pixels are unlocked only after the session closes, and before any
                // RotateFlip, which needs an unlocked bitmap.
                b.UnlockBits(data);

                // Orientation values 1 to 8 follow the EXIF orientation numbering; for example 6
                // turns the image 90 degrees clockwise, so a 400 by 300 decode becomes 300 by 400.
                switch (orientation)
                {
                    case 1:
                        // Value 1 is already upright, so no transform is needed.
                        b.RotateFlip(RotateFlipType.RotateNoneFlipNone);
                        break;
                    case 2:
                        b.RotateFlip(RotateFlipType.RotateNoneFlipX);
                        break;
                    case 3:
                        b.RotateFlip(RotateFlipType.Rotate180FlipNone);
                        break;
                    case 4:
                        b.RotateFlip(RotateFlipType.Rotate180FlipX);
                        break;
                    case 5:
                        b.RotateFlip(RotateFlipType.Rotate90FlipX);
                        break;
                    case 6:
                        b.RotateFlip(RotateFlipType.Rotate90FlipNone);
                        break;
                    case 7:
                        b.RotateFlip(RotateFlipType.Rotate270FlipX);
                        break;
                    case 8:
                        b.RotateFlip(RotateFlipType.Rotate270FlipNone);
                        break;
                    default:
                        // Orientation starts at 0, so unless NEF_Load writes a value from 1 to 8,
                        // Load returns null instead of the bitmap.
                        return null;
                }
                return b;
            }
            catch (ICLException e)
            {
                throw e;
            }
            catch (Exception e)
            {
                throw new NEFException(12, "NEF_Load", e);
            }
        }
        #endregion
    }

    internal class JPEGException : ICLException
    {
        #region Helper Methods
        /// <summary>
        /// SUCCESS maps to an empty string and any code not listed gives the generic unknown
        /// message.
        /// </summary>
        public static string FormatMessage(JpegError code)
        {
            string returnString = string.Empty;
            switch (code)
            {
                case JpegError.JPEGERROR_INVALIDKEY:
                    returnString = "Invalid key passed to JPEG library";
                    break;
                case JpegError.JPEGERROR_COULDNOTREADRGB:
                    returnString = "Could not read RGB data";
                    break;
                case JpegError.JPEGERROR_COULDNOTWRITE:
                    returnString = "JPEG could not be saved";
                    break;
                case JpegError.JPEGERROR_OUTOFMEMORY:
                    returnString = "Out of memory";
                    break;
                case JpegError.JPEGERROR_INVALIDFORMAT:
                    returnString = "Invalid file format";
                    break;
                case JpegError.JPEGERROR_SUCCESS:
                    break;
                default:
                    returnString = "An unknown error occurred";
                    break;
            }

            return returnString;
        }
        #endregion

        #region Constructors
        /// <summary>
        /// The message joins the method name and the text, for example "Load : Out of memory" when
        /// given "Load" and JPEGERROR_OUTOFMEMORY.
        /// </summary>
        public JPEGException(JpegError code, string method)
            : base("JPEG", method + " : " + FormatMessage(code))
        {
        }

        public JPEGException(JpegError code, string method, Exception inner)
            : base("JPEG", method + " : " + FormatMessage(code), inner)
        {
        }
        #endregion
    }

    /// <summary>
    /// Only the metadata differs; loading and saving come from ImageFormatDefault.
    /// </summary>
    internal class ImageFormatBMP : ImageFormatDefault
    {
        public override string Description
        {
            get { return "Windows bitmap file"; }
        }

        public override ImageFormatEnum ImageFormat
        {
            get { return ImageFormatEnum.Bmp; }
        }

        public override string MimeType
        {
            get { return "image/bmp"; }
        }

        public override string[] Extensions
        {
            get { return new string[] { "bmp" }; }
        }
    }

    /// <summary>
    /// Like the BMP handler, only the descriptive members are overridden.
    /// </summary>
    internal class ImageFormatGIF : ImageFormatDefault
    {
        public override string Description
        {
            get { return "Compuserve GIF file"; }
        }

        public override ImageFormatEnum ImageFormat
        {
            get { return ImageFormatEnum.Gif; }
        }

        public override string MimeType
        {
            get { return "image/gif"; }
        }

        public override string[] Extensions
        {
            get { return new string[] { "gif" }; }
        }
    }

    internal class ImageFormatTIFF : ImageFormatDefault
    {
        public override string Description
        {
            get { return "TIFF file"; }
        }

        public override ImageFormatEnum ImageFormat
        {
            get { return ImageFormatEnum.Tiff; }
        }

        public override string MimeType
        {
            get { return "image/tiff"; }
        }

        public override string[] Extensions
        {
            // Both spellings map to the same format, so either extension selects this handler.
            get { return new string[] { "tif", "tiff" }; }
        }
    }
}
