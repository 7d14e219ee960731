/*
 * Holds the settings and shared references for a compression run in static fields, so every caller
 * in the process reads and writes one set of values, and each value stays until it is overwritten.
 * Most fields sit behind internal get/set properties that add no checks. The error log paths, the
 * active presentation and the PowerPoint version number are public fields that are used directly.
 * PPTHTMLParser reads fltPPTVersionNumber to choose how shape IDs are taken from exported HTML.
 */
using JaltaTia.CommonLibrary;
using PowerPoint = Microsoft.Office.Interop.PowerPoint;

namespace JaltaTia.PPTCompLibrary.Compression
{
    class CompressionConfig
    {
        #region variables

        private static string strInputPresentation;
        private static string strOutputPresentation;
        private static float  oSize;
        private static int cQuality;
        private static CompLevel cLevel;
        private static string strTempFolder;
        private static string strOutputHTMLFolder;
        private static int intImageCount;
        private static int intImageOutputDPI;
        private static bool blIsTrialVersion;
        public static string strErrorLogDir;
        public static string strKnownErrorLogPath;
        public static string strUnknownErrorLogPath;
        /// <summary>
        /// Shared COM reference to a presentation, reachable from any code in the process until it
        /// is replaced or set to null.
        /// </summary>
        public static PowerPoint.Presentation ActivePresentation;

        /// <summary>
        /// PPTHTMLParser compares this with 12 exactly. Any other value, including the default 0
        /// before it is set, selects the non-2007 way of reading IDs.
        /// </summary>
        public static float fltPPTVersionNumber;
        
        #endregion

        #region properties
        internal static string InputPresentation
        {
            get { return strInputPresentation; }
            set { strInputPresentation = value; }
        }

        internal static string OutputPresentation
        {
            get { return strOutputPresentation; }
            set { strOutputPresentation = value; }
        }
        internal static int ImageCount
        {
            get { return intImageCount; }
            set { intImageCount = value; }
        }
        internal static float OriginalSize
        {
            get { return oSize; }
            set { oSize = value; }
        }

        internal static int CompressionQuality
        {
            get { return cQuality; }
            set { cQuality = value; }
        }

        internal static CompLevel CompressionLevel
        {
            get { return cLevel; }
            set { cLevel = value; }
        }
        internal static string TempFolder
        {
            get { return strTempFolder; }
            set { strTempFolder = value; }
        }
        internal static string OutputHTMLFolder
        {
            get { return strOutputHTMLFolder; }
            set { strOutputHTMLFolder = value; }
        }

        internal static int OutputImageDPI
        {
            get { return intImageOutputDPI; }
            set { intImageOutputDPI = value; }
        }

        internal static bool IsTrialVersion
        {
            get { return blIsTrialVersion; }
            set { blIsTrialVersion = value; }
        }
        #endregion
    }
}
