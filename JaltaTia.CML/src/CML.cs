using System;
using System.Linq;

namespace JaltaTia.CML
{
    public class CML
    {
        #region EventsAndDelegates
        public event JaltaTia.CommonLibrary.myIntDel OnSectionCounted;
        public event JaltaTia.CommonLibrary.myIntDel OnSectionCompressed;
        #endregion


        #region Properties
        /// <summary>
        /// If this is set to true, then the compression libraries will not continue processing.  
        /// </summary>
        public bool StopCompression
        {
            get
            {
                // The getter reports true as soon as any one loaded format has been asked to stop;
                // null entries are skipped.
                foreach (ICompFormat compType in aryCFormats)
                {
                    if (compType != null)
                    {
                        if (compType.StopCompression)
                        {
                            return true;
                        }
                    }
                }
                return false;
            }
            set
            {
                // Every loaded format is told, active or idle, so a later false resets them all
                // and they stay usable.
                foreach (ICompFormat compType in aryCFormats)
                {
                    if (compType != null)
                    {
                        // A failure in one format is only logged, so the remaining formats still
                        // receive the stop request.
                        try
                        {
                            compType.StopCompression = value;
                        }
                        catch (Exception ex)
                        {
                            JaltaTia.CommonLibrary.CommonUtil.LogError(ex, "Failed to stop CML library: " + compType.ToString());
                        }
                    }
                }
            }
        }
        #endregion


        #region Event Handlers
        /// <summary>
        /// Relays progress from the active format to this class's subscribers; with no subscribers
        /// the value is dropped.
        /// </summary>
        private void compTypeFormatter_OnSectionCounted(int myInt)
        {
            if (OnSectionCounted != null)
            {
                OnSectionCounted(myInt);
            }
        }
        private void compTypeFormatter_OnSectionCompressed(int myInt)
        {
            if (OnSectionCompressed != null)
            {
                OnSectionCompressed(myInt);
            }
        }
        #endregion
        /// <summary>
        /// Creates Temporary directories and inits the Compression brain and all object formats
        /// </summary>
        /// <param name="myCMLInitArgs">Initialisation settings, including the formats to load and the temporary directory</param>
        public void Initialise(CMLInitArgs myCMLInitArgs)
        {
            //if the CompressionFormats is empty, init all
            if (myCMLInitArgs.CompressionFormats == null)
            {
                // A null list means every value of CompressionTypeEnum is loaded; an empty but
                // non-null array loads nothing, and every later Process call then throws for an
                // unknown file type.
                myCMLInitArgs.CompressionFormats = (JaltaTia.CommonLibrary.CompressionTypeEnum[])Enum.GetValues(typeof(JaltaTia.CommonLibrary.CompressionTypeEnum));
            }

            //create the temp directory path
            String strMessage;
            try
            {
                // Any failure here is replaced by a generic message that does not carry the inner
                // exception, so the real cause is not passed on to the caller.
                JaltaTia.CommonLibrary.CommonUtil.CreateTempDir(myCMLInitArgs.TempDirectory);
            }
            catch
            {
                strMessage = "Failed to delete temporary directory : " + myCMLInitArgs.TempDirectory + ". Make sure that no applications are using files or folders withing it";
                throw new Exception(strMessage);
            }

            //now init the compression types
            foreach (JaltaTia.CommonLibrary.CompressionTypeEnum cType in myCMLInitArgs.CompressionFormats)
            {
                ICompFormat compFormatter = null;
                // The PST handler receives the whole init structure rather than a quality level,
                // so OneTimeInit must unpack whatever object matches its own format.
                object oCompressionLevel = 0;
                switch (cType)
                {
                    case JaltaTia.CommonLibrary.CompressionTypeEnum.Images:
                        compFormatter = new CompFormatImage();
                        oCompressionLevel = myCMLInitArgs.ImageCompressionQuality;
                        break;
                    case JaltaTia.CommonLibrary.CompressionTypeEnum.PowerPoint:
                        compFormatter = new CompFormatPPT();
                        oCompressionLevel = myCMLInitArgs.PowerPointCompressionQuality;
                        break;
                    case JaltaTia.CommonLibrary.CompressionTypeEnum.Word:
                        compFormatter = new CompFormatWRD();
                        oCompressionLevel = myCMLInitArgs.WordCompressionQuality;
                        break;
                    case JaltaTia.CommonLibrary.CompressionTypeEnum.PST:
                        compFormatter = new CompTypePST();
                        oCompressionLevel = myCMLInitArgs;
                        break;
                }
                // A type with no matching case is skipped quietly, and a format whose OneTimeInit
                // throws is logged and left out of aryCFormats, so its files later fail the
                // extension lookup.
                if (compFormatter != null)
                {
                    try
                    {
                        compFormatter.OneTimeInit(oCompressionLevel, myCMLInitArgs.PerformCompressionDebugging, myCMLInitArgs.TempDirectory, myCMLInitArgs.AllowKillOfOfficeApps);
                        aryCFormats.Add(compFormatter);
                    }
                    catch (Exception ex)
                    {
                        JaltaTia.CommonLibrary.CommonUtil.LogError(ex, "Failed to initialise CML library " + cType.ToString());
                    }
                }
                // These two flags are copied on every pass of the loop; they depend only on the
                // init args, so the last copy wins with the same values.
                blAllowRecompression = myCMLInitArgs.AllowRecompression;
                blEmbedStatsInFileStreams = myCMLInitArgs.EmbedCompressionSummaryInCustomFileStream;                
            }            
        }
        /// <summary>
        /// Shuts down and releases all compression libraries
        /// </summary>
        public void Dispose()
        {
            //dispose of the libraries
            foreach (ICompFormat comp in aryCFormats)
            {
                try
                {
                    // Each library is shut down on its own so that one failure does not leave the
                    // others running.
                    comp.OneTimeDispose();
                }
                catch (Exception ex)
                {
                    JaltaTia.CommonLibrary.CommonUtil.LogError(ex, "Failed to shut down CML sub library: " + comp.CompressionType.ToString());
                }
            }

            //destroy the array
            aryCFormats.Clear();
        }

        /// <summary>
        /// Main Processing function. 
        /// </summary>
        /// <param name="strInputObjectPath">Full path and file name of input object (word, ppt or image) to be optimised</param>
        /// <param name="strOutputObjectPath">Full path and file name of output object. It is possible for this path to be the same as the input object such that the in-place method of updating is applie</param>
        /// <returns>Structure containing relevant details about the compression that was party applied. Details include size change, C# exception if any occured and the final output file name</returns>
        public CMLResultArgs Process(String strInputObjectPath, String strOutputObjectPath)
        {                        
            //fire up new appdomain incase of threaded compression
            AppDomain myNewDomain = AppDomain.CreateDomain("CML_Thread");
            ICompFormat compTypeFormatter = null;
            try
            {
                //Get the comp formatter from the input path
                compTypeFormatter = GetCompFormatFromString(strInputObjectPath);
                // The log is written next to the input, e.g. input folder plus file name plus
                // "_complog.txt"; mail archives are excluded from this debug log.
                String strCompressionLogFilePath = JaltaTia.CommonLibrary.CommonUtil.GetFolderFromFilePath(strInputObjectPath) + JaltaTia.CommonLibrary.CommonUtil.GetFileNameFromPath(strInputObjectPath) + "_complog.txt";
                // GetCompFormatFromString throws for an unknown extension before any debug log is
                // opened, so there is nothing to close on that path.
                if (compTypeFormatter.CompressionType != JaltaTia.CommonLibrary.CompressionTypeEnum.PST)
                {
                    JaltaTia.CommonLibrary.CommonUtil.StartCompressionDebugging(strCompressionLogFilePath);
                }

                JaltaTia.CommonLibrary.CommonUtil.WriteCompressionMsg("JaltaTia CML - Performing Compression....");

                System.TimeSpan tsStarted = StartProcessStopWatch();
                CMLResultArgs myCMLResultArgs = new CMLResultArgs();
                JaltaTia.CommonLibrary.FileCompStat myFCS = new JaltaTia.CommonLibrary.FileCompStat();

                //already compressed and recompression not allowed - pass the file through untouched
                if (blEmbedStatsInFileStreams && JaltaTia.CommonLibrary.CommonUtil.StopOptimisation(strInputObjectPath, ref myFCS, compTypeFormatter.LibraryVersion) && !blAllowRecompression)
                {
                    JaltaTia.CommonLibrary.CommonUtil.WriteCompressionMsg("\r\nCopying to Output");
                    // For in-place processing the copy is skipped because input and output are the
                    // same file.
                    if (strInputObjectPath != strOutputObjectPath)
                    {
                        System.IO.File.Copy(strInputObjectPath, strOutputObjectPath, true);
                    }
                    myCMLResultArgs.Reduction = 0f;
                    System.IO.FileInfo myFileInfo = new System.IO.FileInfo(strInputObjectPath);
                    myCMLResultArgs.NewFileLength = myFileInfo.Length;
                    myCMLResultArgs.OldFileLength = myFileInfo.Length;
                    myCMLResultArgs.IsOriginal = true;
                    myCMLResultArgs.OutputFileName = strOutputObjectPath;
                    // Both progress events are raised at 100 so that listeners still reach completion
                    // on the pass-through path.
                    if (OnSectionCounted != null)
                    {
                        OnSectionCounted(100);
                    }
                    if (OnSectionCompressed != null)
                    {
                        OnSectionCompressed(100);
                    }
                }
                else
                {
                    JaltaTia.CommonLibrary.CommonUtil.WriteCompressionMsg("\r\n\r\nOPTIMISING...");
                    myCMLResultArgs = PerformCompression(strInputObjectPath, strOutputObjectPath, compTypeFormatter);
                    JaltaTia.CommonLibrary.CommonUtil.WriteCompressionMsg("\r\n\r\nOPTIMISATION COMPLETE");

                    JaltaTia.CommonLibrary.CommonUtil.WriteCompressionMsg("\r\n\r\nSetting Comments (DSOFile)");
                    // This uses the output name returned by the format, which may differ from the
                    // requested output path.
                    JaltaTia.CommonLibrary.CommonUtil.SetCommentsAndFileTimeStampInfo(myCMLResultArgs.OutputFileName);
                }

                if (myFCS.Populated)
                {
                    myCMLResultArgs.PreviouslyCompressed = true;
                    myCMLResultArgs.PreviouslyCompressedInfo = myFCS;
                }

                myCMLResultArgs.ProcessingTime = StopProcessStopWatch(tsStarted);

                //call garbage collector
                GC.Collect();
                GC.WaitForPendingFinalizers();
                JaltaTia.CommonLibrary.CommonUtil.WriteCompressionMsg("\r\n\r\nFINISHED");

                //send back the result structure
                return myCMLResultArgs;
            }
            finally
            {
                // Also on an exception, so neither the debug log nor the domain is left open.
                if (compTypeFormatter != null && compTypeFormatter.CompressionType != JaltaTia.CommonLibrary.CompressionTypeEnum.PST)
                {
                    JaltaTia.CommonLibrary.CommonUtil.EndCompressionDebugging();
                }
                AppDomain.Unload(myNewDomain);
            }
        }


        private CMLResultArgs PerformCompression(String strInputObjectPath, String strOutputObjectPath, ICompFormat compTypeFormatter)
        {
            //bind the events
            compTypeFormatter.OnSectionCounted -= new JaltaTia.CommonLibrary.myIntDel(compTypeFormatter_OnSectionCounted);
            compTypeFormatter.OnSectionCompressed -= new JaltaTia.CommonLibrary.myIntDel(compTypeFormatter_OnSectionCompressed);
            compTypeFormatter.OnSectionCounted += new JaltaTia.CommonLibrary.myIntDel(compTypeFormatter_OnSectionCounted);
            compTypeFormatter.OnSectionCompressed += new JaltaTia.CommonLibrary.myIntDel(compTypeFormatter_OnSectionCompressed);

            //get the timestamp details of the input file
            JaltaTia.CommonLibrary.CommonUtil.WriteCompressionMsg("\r\nGetting File TimeStamp");
            // The input timestamps are captured before compression, since in-place processing
            // overwrites the input file.
            JaltaTia.CommonLibrary.FileTimeStampInfo myInpTSInfo = JaltaTia.CommonLibrary.CommonUtil.GetFileTimeStampInfo(strInputObjectPath);

            //perform the compression
            CMLResultArgs myCMLResultArgs = compTypeFormatter.Process(strInputObjectPath,strOutputObjectPath);

            //needs to be embeded in a custom file stream?
            if (blEmbedStatsInFileStreams  && !myCMLResultArgs.IsCanceled)
            {
                JaltaTia.CommonLibrary.CommonUtil.WriteCompressionMsg("\r\n\r\nWriting Comp Stats to Stream");
                JaltaTia.CommonLibrary.FileCompStat fcStat = BuildCompStatStruct(myCMLResultArgs, compTypeFormatter);
                JaltaTia.CommonLibrary.CommonUtil.WriteCompressionStructToStream(myCMLResultArgs.OutputFileName, fcStat);

                //set the time stamp info on the output file to be the same as the input file
                JaltaTia.CommonLibrary.CommonUtil.WriteCompressionMsg("\r\n\r\nSetting TimeStamp Info");
                // Like the stats stream, the timestamps go onto the returned OutputFileName, which
                // may differ from the requested output path.
                JaltaTia.CommonLibrary.CommonUtil.SetFileTimeStampInfo(myCMLResultArgs.OutputFileName, myInpTSInfo);
            }

            //return
            return myCMLResultArgs;
        }


        public static bool IsFilePreviouslyCompressed(String strFilePath)
        {            
            JaltaTia.CommonLibrary.FileCompStat myFCS = new JaltaTia.CommonLibrary.FileCompStat();
            myFCS.Populated = false;

            // An empty library version is passed, so this checks only for the presence of a
            // marker, whatever version wrote it.
            if (JaltaTia.CommonLibrary.CommonUtil.StopOptimisation(strFilePath, ref myFCS, ""))
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        private JaltaTia.CommonLibrary.FileCompStat BuildCompStatStruct(CMLResultArgs myCMLResultArgs, ICompFormat compTypeFormatter)
        {
            JaltaTia.CommonLibrary.FileCompStat myCS = new JaltaTia.CommonLibrary.FileCompStat();
            myCS.Populated = true;
            myCS.CompressionLevel = compTypeFormatter.GetCompLevel();
            // Local time is stored as the compression time.
            myCS.CompressionTime = DateTime.Now;
            myCS.Reduction = myCMLResultArgs.Reduction;
            myCS.InitialSize = myCMLResultArgs.OldFileLength;
            myCS.CompressedSize = myCMLResultArgs.NewFileLength;
            myCS.LibVersion = compTypeFormatter.LibraryVersion;

            return myCS;
        }
        /// <summary>
        /// Looks through the appropriate library classes for a format object, based on the extension of a given input objects
        /// </summary>
        /// <param name="strInputObj">Full path to input object file</param>
        /// <returns>Appropriate format object</returns>
        internal ICompFormat GetCompFormatFromString(String strInputObj)
        {
            // The extension is matched case-insensitively and without the dot; the first loaded
            // format that lists it wins, so load order settles any overlap.
            String strObjectExtension = System.IO.Path.GetExtension(strInputObj).Replace(".", "").ToLower();

            //look through the comp Formats
            foreach (ICompFormat compTypeFormatter in aryCFormats)
            {
                foreach (String sOne in compTypeFormatter.Extensions)
                {
                    if (strObjectExtension == sOne.ToLower())
                    {
                        return compTypeFormatter;
                    }
                }
            }

            //if none found - error.
            throw new Exception("The JaltaTia CML has encounted a Fatal Exception : Unknown input file type - " + strInputObj);
        }
        /// <summary>
        /// Starts a stopwatch which will hold processing time
        /// </summary>
        /// <returns>Current time of day</returns>
        private System.TimeSpan StartProcessStopWatch()
        {
            // Only the time of day is recorded, so elapsed time is measured within a 24-hour
            // window.
            return DateTime.Now.TimeOfDay;                     
        }
        /// <summary>
        /// Stops the stopwatch and stores the diff between the started time and stopped time as System.Timespan
        /// </summary>
        /// <param name="tsStarted">Started time/Current Date Time</param>
        /// <returns>Time taken to process</returns>
        private System.TimeSpan StopProcessStopWatch(System.TimeSpan tsStarted)
        {
            System.TimeSpan ts = DateTime.Now.TimeOfDay.Subtract(tsStarted);
            // A negative difference means midnight was crossed, e.g. start 23:59 and end 00:01
            // gives -23:58, plus one day gives 2 minutes. Runs longer than a day cannot be
            // measured this way.
            if (ts < System.TimeSpan.Zero)
            {
                ts = ts.Add(System.TimeSpan.FromDays(1));
            }
            return ts;
        }
        #region Class Variables
        /// <summary>
        /// ArrayList to hold all ICompFormat objects. 
        /// </summary>
        private System.Collections.ArrayList aryCFormats = new System.Collections.ArrayList();
        private bool blAllowRecompression;
        private bool blEmbedStatsInFileStreams;
        #endregion
    }
}
