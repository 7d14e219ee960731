using System;
using System.Windows.Forms;
using System.IO;
using Microsoft.Win32;
using JaltaTia.CommonLibrary;
using JaltaTia.CommonLibrary.CompEngineUtil;



using JaltaTia.ICL;

namespace JaltaTia.CommonLibrary.CompEngineUtil
{
    /// <summary>
    /// Holds the engine settings and relays progress counts from the engine to subscribers of the
    /// two events.
    /// </summary>
    public class OfficeCompEngineManager
    {
        #region Class Variables

        /// <summary>
        /// Set from outside through IsActive; the manager never changes it itself.
        /// </summary>
        private bool blIsActive;    // True if the engine manager is active
        /// <summary>
        /// Only stored here; whoever runs the compression has to poll StopCompression to stop.
        /// </summary>
        private bool blStopCompression; // True to stop compression immediately
        private bool blPerformCompressionLogging = false; // True if the compression logs are to be written out
        /// <summary>
        /// Starts as true in the constructor so that the first run can do the one-time Initialise.
        /// </summary>
        protected bool blFirstInit; // True if it is the first time this compression engine is being initialised
        protected CompConfig engineConfig; // Object containing the configurations to instantiate the instance
        protected String strTempDir; // Directory of the temporary files
        private bool blAllowKillOfficeApp = false; // True if Office processes may be killed

        #endregion

        #region Properties

        /// <summary>
        /// If set to true, the engine is active
        /// </summary>
        public bool IsActive
        {
            get { return this.blIsActive; }
            set { this.blIsActive = value; }
        }

        /// <summary>
        /// Set to true to stop compression immediately
        /// </summary>
        public virtual bool StopCompression
        {
            get { return this.blStopCompression; }
            set { this.blStopCompression = value; }
        }

        /// <summary>
        /// Allows debugging of compression
        /// </summary>
        protected bool PerformCompressionDebugging
        {
            set
            {
                this.blPerformCompressionLogging = value;
                // Both flags are kept the same, so the logging switch should go through this
                // setter and not the field.
                CommonUtil.PerformCompressionDebugging = value; // As CommonUtil is also referencing it
            }

            get { return this.blPerformCompressionLogging; }
        }

        /// <summary>
        /// True if we are allowed to kill the Office process
        /// </summary>
        public bool AllowKillOfOfficeApp
        {
            // Read-only, so the choice made at construction holds for the life of the manager.
            get { return this.blAllowKillOfficeApp; }
        }
        #endregion


        #region Events

        /// <summary>
        /// Event fire when counts are found
        /// </summary>
        public event myIntDel OnDivisionCounted;

        /// <summary>
        /// Event fire when file has been compressed
        /// </summary>
        public event myIntDel OnDivisionCompressed;

        #endregion

        #region Constructors

        /// <summary>
        /// The temp directory and config are stored as given, with no check for null or an empty
        /// path.
        /// </summary>
        public OfficeCompEngineManager(bool blPerformCompressionLogging, String strTempDir, CompConfig engineConfig, bool blAllowKillOfficeApps)
        {
                    this.engineConfig = engineConfig;
                    // Goes through the property so CommonUtil gets the same logging setting.
                    this.PerformCompressionDebugging = blPerformCompressionLogging;
                    this.strTempDir = strTempDir;
                    this.blAllowKillOfficeApp = blAllowKillOfficeApps;
                    this.blFirstInit = true;
        }        
        #endregion

        #region Callbacks

        /// <summary>
        /// Inform observers that we have files counted
        /// </summary>
        /// <param name="ObjNumber">Accumulative number of counted files</param>
        protected void myCompEngine_OnObjectCounted(int ObjNumber)
        {
            // A null event means nobody has subscribed, and invoking it would throw.
            if (this.OnDivisionCounted != null)
                this.OnDivisionCounted(ObjNumber);
        }

        /// <summary>
        /// Inform observers that we have compressed files
        /// </summary>
        /// <param name="ObjNumber">Accumulative number of compressed files</param>
        protected void myCompEngine_OnObjectCompressed(int ObjNumber)
        {
            // Same null check as for counting; the number passed on is a running total, not a
            // difference.
            if (this.OnDivisionCompressed != null)
                this.OnDivisionCompressed(ObjNumber);
        }

        #endregion

        #region Helper Methods

        /// <summary>
        /// Initialises engines, just need to do once
        /// </summary>
        protected void Initialise()
        {
            // Initialise the comp engines
            ImageFormatEnum[] ImageFormats = new ImageFormatEnum[] { ImageFormatEnum.Jpeg, ImageFormatEnum.Png, ImageFormatEnum.Gif, ImageFormatEnum.Wmz, ImageFormatEnum.Emf, ImageFormatEnum.Wmf };
            // The format list passed here decides which image types the engine is set up for.
            ICL.ICL.Initialise(ImageFormats);

            // Only write the compression logs if required
            ICL.ICL.WriteCompressionLogs = blPerformCompressionLogging;
        }

        /// <summary>
        /// Disposes of engines, just need to do once
        /// </summary>
        /// 
        protected void Dispose()
        {
            // Throw them away
            ICL.ICL.Dispose();

            // Collect out instances
            System.GC.Collect();
        }

        /// <summary>Checks if currently install ms office version is supported</summary>
        /// <param name="strVersionNumber"></param>
        /// <returns>True if version is valid</returns>
        protected bool IsOfficeVersionValid(String strVersionNumber)
        {
            // Convert the version number
            float fVersionNumber = float.Parse(strVersionNumber, System.Globalization.CultureInfo.InvariantCulture);

            // Version 10 and above, is fully compatible
            if (fVersionNumber >= 10)
            {
                // Version strings such as "11.0" parse to 11 and pass here.
                return true;
            }

            /*
            The Microsoft Office version numbers are
            XP (2002) = version 10
            2000      =        9
            97        =        8.0
            95        =        7.0
            */
            // Show a warning message about how this tool is designed to work with Microsoft Office 2002 or higher
            string msg = CommonUtil.GetApplicationName() + " is only compatible with Microsoft Office XP(2002) or higher.  Please update your Office version.";
            // Passing a null owner means the error box has no parent window; the caller only gets
            // false back once the user closes it.
            MessageBox.Show(null, msg, CommonUtil.GetApplicationName() + " Error", MessageBoxButtons.OK, MessageBoxIcon.Hand);

            // Anything below 10, such as "9.0" for Office 2000, ends here.
            return false;
        }
        #endregion
    }
}
