/*
 * Runs one compression of a presentation through PowerPoint, automated over COM.
 * CompressPresentation calls Initialise first. Initialise records whether PowerPoint was already
 * running, may kill it, starts an application, saves its default web options and overrides them
 * for HTML export. The application, engine config and temp dir then go to PPTCompInterface, whose
 * progress events are routed to the base handlers. If the engine fails, the result reports the
 * original file unchanged. Dispose restores the saved web options and then either quits
 * PowerPoint, with a timed kill as fallback, or only releases the COM reference.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using JaltaTia.PPTCompLibrary.Compression;
using JaltaTia.PPTCompLibrary.Globals;

using JaltaTia.CommonLibrary;
using JaltaTia.CommonLibrary.CompEngineUtil;

using System.Diagnostics;
using System.Security.Permissions;
using PowerPoint = Microsoft.Office.Interop.PowerPoint;

namespace JaltaTia.PPTCompLibrary
{
    /// <summary>
    /// Link-time demand: only callers signed with the strong-name public key given here may link to
    /// this class.
    /// </summary>
    [StrongNameIdentityPermission(SecurityAction.LinkDemand, PublicKey = "00240000048000009400000006020000002400005253413100040000010001002709CE6F2693CF0ACA86EBA8D7F92DF55F94923BBC620BCB365F8478CCA38305A65B21B9ECE9FA023D6746C0829C13F2F3623F5B15AC3473D71FD3518BBC6A2A69F1FE69A35C1CF643D50C575B51CF965C247566D6E3A7654F4901BFF8CE5139EC4BA0DC2DE772E5C0342E27A8B576633455B5D20F13FB9EA63A2E4D30C3F7CB")]
    public class PPTCompManager : OfficeCompEngineManager
    {
        PowerPoint.Application pptApp;
        PPTCompInterface pptCompEngine;

        /// <summary>
        /// True when a powerpnt process existed before Initialise. Unless killing is allowed, this
        /// makes Dispose release the instance rather than quit it.
        /// </summary>
        bool blPPTOpenPreInit;

        public override bool StopCompression
        {
            get
            {
                return base.StopCompression;
            }
            // Also sets the static PPTCompInterface.KillEngine, which is shared by every engine in
            // the process, not only this manager's.
            set
            {
                PPTCompInterface.KillEngine = value;
                base.StopCompression = value;
            }
        }
        public static string LibraryVersion
        {
            get
            {
                return PPTCompInterface.LibraryVersion;
            }
        }

        /// <summary>
        /// Deletes leftover subfolders in the temp dir's parent whose names contain the temp
        /// folder's name. The name is cut from the path as written, so the parent keeps its case.
        /// </summary>
        public PPTCompManager(CompConfig engineConfig, bool blPerformCompressionLogging, string strTempDir, bool blAllowKillOfficeApps)
            : base (blPerformCompressionLogging, strTempDir, engineConfig, blAllowKillOfficeApps )
        {
            // Example: for "C:\Temp\PPTComp" whose name part is "PPTComp", the identifier becomes
            // "pptcomp". The Substring drops the name's 7 characters from the end, which leaves
            // "C:\Temp\" as the folder to search.
            string strLowerTempDir = CommonUtil.GetFileOrFolderName(strTempDir).ToLower();
            string strTempDirNew = strTempDir.Substring(0, strTempDir.Length - CommonUtil.GetFileOrFolderName(strTempDir).Length);
            CommonUtil.DeleteAllSubFoldersContainingIdent(strTempDirNew, strLowerTempDir);
        }

        public void Initialise()
        {
            // Must run before ClosePowerPointIfOpen. After a kill, the check would no longer see
            // the process that was running before.
            blPPTOpenPreInit = IsPowerPointOpen();
            ClosePowerPointIfOpen(base.AllowKillOfOfficeApp);
            base.Initialise();
            
            pptApp = null;
            pptApp = new PowerPoint.ApplicationClass();

            pptApp.ShowWindowsInTaskbar = Microsoft.Office.Core.MsoTriState.msoFalse;

            // Saves the application's current defaults before SetWebOptionsToValues overwrites
            // them, so Dispose can write them back.
            webOptions = GetWebOptions(pptApp.DefaultWebOptions);
            SetWebOptionsToValues(pptApp);
            
           

            if (!base.IsOfficeVersionValid(pptApp.Version))
            {
                // Application.Exit asks the Windows Forms message loops to close and then returns,
                // so the rest of Initialise still runs.
                Application.Exit();
            }

            if(base.AllowKillOfOfficeApp)
            {
                // Lowers every powerpnt process to Idle priority, but only when this manager may
                // kill Office apps.
                CommonUtil.SetProcessPriorityLevel("powerpnt", ProcessPriorityClass.Idle);
            }

            base.IsActive = true;
            
        }

        /// <summary>
        /// Timer callback, run on a thread-pool thread if Quit has not returned in time. It passes
        /// true, so the kill happens whatever AllowKillOfOfficeApp says.
        /// </summary>
        private void KillPPT_Timeout(object state)
        {
            CommonUtil.WriteCompressionMsg("\r\nQuit failed - Killing Process....");
            ClosePowerPointIfOpen(true);
        }

        public void Dispose()
        {
            base.Dispose();
            base.IsActive = false;

            if (pptApp != null)
            {
                try
                {
                    // Writes back the defaults captured in Initialise. If this throws, the empty
                    // catch below skips quitting and releasing, and pptApp is still cleared.
                    SetWebOptions(pptApp.DefaultWebOptions, webOptions);
                    
                    

                    // Quits only an instance this manager may end: killing is allowed, or
                    // PowerPoint was not running before Initialise. Otherwise the user's instance
                    // is left running and only this reference is released.
                    if (base.AllowKillOfOfficeApp || !blPPTOpenPreInit)
                    { 
                        CommonUtil.WriteCompressionMsg("\r\nClosing PowerPoint");

                        //Quit() is not a reliable way to close PowerPoint, so the process is killed if it times out
                        
                        System.Threading.Timer QuitTimer = new System.Threading.Timer(KillPPT_Timeout, null, 10000, -1);

                        // The timer fires once after 10000 ms, because a period of -1 means no
                        // repeat. If Quit returns or throws first, the timer is disposed below.
                        // Any exception from Quit is swallowed.
                        try
                        {
                            pptApp.Quit();
                            CommonUtil.WriteCompressionMsg("\r\nKilled using Quit()");
                        }
                        catch { }
                        
                        QuitTimer.Dispose();
                        QuitTimer = null;
                    }
                    else
                    {
                        CommonUtil.WriteCompressionMsg("\r\nReleasing PowerPoint");
                        // Drops this runtime-callable wrapper's reference count on the PowerPoint
                        // object.
                        Marshal.ReleaseComObject(pptApp);
                        
                        // Collecting and waiting for finalizers lets any other wrappers still held
                        // for PowerPoint objects release their references.
                        GC.Collect();
                        GC.WaitForPendingFinalizers();

                        //GC called twice to ensure it is cleaned up
                        GC.Collect();
                        GC.WaitForPendingFinalizers();
                    }
                }
                catch{}

                // Cleared even when restoring or quitting failed, so a second Dispose skips this
                // block.
                pptApp = null;
            }
        }

        public Exception GetAbandonedException()
        {
            // Builds the abandon exception for the caller to throw; it is not thrown here.
            return new PPTException(CEngineFatalExpType.AbandoningCompression);
        }

        public PPTCompLibraryResultArgs CompressPresentation(string strPresInputPath, string strPresOutputPath)
        {
            

            CommonUtil.WriteCompressionMsg("\r\n\r\nComp Man - Initialising");
            // A fresh Initialise each call means a new PowerPoint session per presentation.
            // Dispose at the end closes it on every path.
            Initialise();

            base.IsActive = true;

            CommonUtil.WriteCompressionMsg("\r\nGetting FileInfo");

            // The engine gets both paths through engineConfig, not as constructor arguments.
            engineConfig.InputFolderPath = strPresInputPath;
            engineConfig.OutputFolderPath = strPresOutputPath;
         
            PPTCompLibraryResultArgs myResults = new PPTCompLibraryResultArgs();
             try
            {
                CommonUtil.WriteCompressionMsg("\r\nInit PPTCompI");
                CommonUtil.WriteCompressionMsg("\r\n*****************************************************\r\nCompressing...");

                pptCompEngine = new PPTCompInterface(pptApp, engineConfig, strTempDir);
                
                pptCompEngine.OnSlideCounted += new myIntDel(myCompEngine_OnObjectCounted);
                pptCompEngine.OnSlideCompressed += new myIntDel(myCompEngine_OnObjectCompressed);


                // On success the engine's result is returned as it is, apart from the temp folder
                // and cancellation handling below.
                myResults = pptCompEngine.CompressPresentation();
            }
            catch (Exception ex)
            {
                // Failure result: the input file is reported as the output, with equal old and new
                // lengths. Reduction keeps the struct default of 0.
                myResults.FatalException = ex;
                myResults.OutputFileName = strPresInputPath;
                myResults.IsOriginal = true;
                myResults.OldFileLength = CommonUtil.GetFileSizeBytes(strPresInputPath);
                myResults.NewFileLength = myResults.OldFileLength;
            }
            CommonUtil.WriteCompressionMsg("\r\n*****************************************************\r\nDisposing PPTCompL");

             // Adopts a temp folder reported by the engine, so the deletion below and later runs
             // use it.
             if (myResults.NewTempFolderLocation != null && myResults.NewTempFolderLocation != "")
                {
                    strTempDir = myResults.NewTempFolderLocation;
                }

                if (myResults.FatalException != null)
                {
                    CommonUtil.WriteCompressionMsg("\r\nFAILED - Exp occured");
                    // Dispose runs before the temp folder is deleted. The unconditional Dispose at
                    // the end then runs a second time.
                    Dispose();

                    if (!base.PerformCompressionDebugging)
                    {
                        try
                        {
                            CommonUtil.DeleteTempDir(strTempDir);
                        }
                        catch (Exception eDel)
                        {
                            //Exception suppressed as temp folder location is recoverable and DeleteTempDir method logs error.
                            PPTException tdelEx = new PPTException(CEngineFatalExpType.FailedToDeleteTempDir, eDel);
                            tdelEx.LogIfRequired();
                        }
                    }

                    // Reports -1 through the same handler that carries slide-compressed progress.
                    myCompEngine_OnObjectCompressed(-1);

                    //This returns a different result set that a normal exception (not in the main try/catch)
                    if (myResults.FatalException.Message == "Stoping Execution" || (myResults.FatalException.InnerException != null && myResults.FatalException.InnerException.Message == "Stoping Execution"))
                    {
                        myResults.FatalException = null;
                        myResults.NewFileLength = -1;
                        myResults.IsCanceled = true;
                    }
                    // pptApp was already cleared by Dispose. With it null, the final Dispose only
                    // repeats the base cleanup.
                    pptApp = null;
                }
                CommonUtil.WriteCompressionMsg("\r\n\r\nComp Man - Disposing");
                Dispose();
                CommonUtil.WriteCompressionMsg("\r\nDisposed");
            
            return myResults;
        }

        private bool IsPPTResponsive()
        {
            try
            {
                // Any property read works as a probe. A COM failure while reading it is caught and
                // reported as false.
                PowerPoint.PpWindowState i = pptApp.WindowState;

                //task is responsive
            }
            catch
            {
                return false;
            }

            return true;
        }
        
        private bool IsPowerPointOpen()
        {
            return (Process.GetProcessesByName("powerpnt").Length > 0);
        }

        /// <summary>
        /// Static, so it can be called without a manager. Only the first powerpnt process found is
        /// killed, and it looks the processes up twice. Any exception, such as the process exiting
        /// between the two lookups, is swallowed. It does not wait for the process to exit.
        /// </summary>
        public static void ClosePowerPointIfOpen(bool blAllowClose)
        {
            if (blAllowClose)
            {
                try
                {
                    if (Process.GetProcessesByName("powerpnt").Length > 0)
                    {
                        Process.GetProcessesByName("powerpnt")[0].Kill();
                        CommonUtil.WriteCompressionMsg("\r\nKilled using Kill()");
                    }
                }
                catch
                { }
            }
        }
        #region Setting HTML Options (NOTE: Some settings are per application session, some per document)

        /// <summary>
        /// Snapshot of the DefaultWebOptions values that SetWebOptionsToValues changes, kept so
        /// they can be restored.
        /// </summary>
        internal struct WebOptions
        {
            internal Microsoft.Office.Core.MsoTriState ResizeGraphics;
            internal Microsoft.Office.Core.MsoTriState ShowSlideAnimation;
            internal Microsoft.Office.Core.MsoTriState IncludeNavigation;
            internal PowerPoint.PpHTMLVersion HTMLVersion;
            internal Microsoft.Office.Core.MsoTriState  AllowPNG;
            internal Microsoft.Office.Core.MsoTriState RelyOnVML;
            internal Microsoft.Office.Core.MsoTriState SaveNewWebPagesAsWebArchives;
            internal Microsoft.Office.Core.MsoTargetBrowser TargetBrowser;
            internal Microsoft.Office.Core.MsoTriState OrganizeInFolder;
            internal Microsoft.Office.Core.MsoTriState UseLongFileNames;
            internal Microsoft.Office.Core.MsoTriState UpdateLinksOnSave;
            internal Microsoft.Office.Core.MsoTriState CheckIfOfficeIsHTMLEditor;
            internal Microsoft.Office.Core.MsoScreenSize ScreenSize;
            internal Microsoft.Office.Core.MsoEncoding Encoding;
        }
        /// <summary>
        /// Filled in Initialise and read in Dispose. Dispose uses it only while pptApp is non-null,
        /// which means after Initialise has run.
        /// </summary>
        WebOptions webOptions;
        /// <summary>
        /// Fills a new local struct and returns it without touching the field; Initialise assigns
        /// the result.
        /// </summary>
        internal WebOptions GetWebOptions(PowerPoint.DefaultWebOptions myWebOptions)
        {
            WebOptions webOptions = new WebOptions();
            webOptions.AllowPNG = myWebOptions.AllowPNG;
            webOptions.ResizeGraphics = myWebOptions.ResizeGraphics;
            webOptions.ShowSlideAnimation = myWebOptions.ShowSlideAnimation;
            webOptions.IncludeNavigation = myWebOptions.IncludeNavigation;
            webOptions.HTMLVersion = myWebOptions.HTMLVersion;
            webOptions.AllowPNG = myWebOptions.AllowPNG;
            webOptions.RelyOnVML = myWebOptions.RelyOnVML;
            webOptions.SaveNewWebPagesAsWebArchives = myWebOptions.SaveNewWebPagesAsWebArchives;
            webOptions.TargetBrowser = myWebOptions.TargetBrowser;
            webOptions.OrganizeInFolder = myWebOptions.OrganizeInFolder;
            webOptions.UseLongFileNames = myWebOptions.UseLongFileNames;
            webOptions.UpdateLinksOnSave = myWebOptions.UpdateLinksOnSave;
            webOptions.CheckIfOfficeIsHTMLEditor = myWebOptions.CheckIfOfficeIsHTMLEditor;
            webOptions.ScreenSize= myWebOptions.ScreenSize;
            webOptions.Encoding = myWebOptions.Encoding;
            
            return webOptions;
        }

        /// <summary>
        /// Writes each captured value back onto the application's DefaultWebOptions.
        /// </summary>
        internal void SetWebOptions(PowerPoint.DefaultWebOptions myWebOptions, WebOptions WebOptions)
        {
          
            myWebOptions.ResizeGraphics =WebOptions.ResizeGraphics;
            myWebOptions.ShowSlideAnimation = WebOptions.ShowSlideAnimation;
            myWebOptions.IncludeNavigation = WebOptions.IncludeNavigation;
            myWebOptions.HTMLVersion = WebOptions.HTMLVersion;
            myWebOptions.AllowPNG = WebOptions.AllowPNG;
            myWebOptions.RelyOnVML = WebOptions.RelyOnVML;
            myWebOptions.SaveNewWebPagesAsWebArchives = WebOptions.SaveNewWebPagesAsWebArchives;
            myWebOptions.TargetBrowser = WebOptions.TargetBrowser;
            myWebOptions.OrganizeInFolder = WebOptions.OrganizeInFolder;
            myWebOptions.UseLongFileNames = WebOptions.UseLongFileNames;
            myWebOptions.UpdateLinksOnSave = WebOptions.UpdateLinksOnSave;
            myWebOptions.CheckIfOfficeIsHTMLEditor =WebOptions.CheckIfOfficeIsHTMLEditor;
            myWebOptions.ScreenSize =WebOptions.ScreenSize;
            myWebOptions.Encoding = WebOptions.Encoding;
        }

        /// <summary>
        /// Fixed export settings: HTML version 4, no PNG, no reliance on VML, web archives, an IE4
        /// target, files organised in a folder, 800x600 screen size and Western encoding. The
        /// parameter shadows the pptApp field; Initialise passes the field.
        /// </summary>
        internal void SetWebOptionsToValues(PowerPoint.Application pptApp)
        {
            
            pptApp.DefaultWebOptions.ResizeGraphics = Microsoft.Office.Core.MsoTriState.msoTrue;
            pptApp.DefaultWebOptions.ShowSlideAnimation = Microsoft.Office.Core.MsoTriState.msoFalse;
            pptApp.DefaultWebOptions.IncludeNavigation = Microsoft.Office.Core.MsoTriState.msoTrue;
            pptApp.DefaultWebOptions.HTMLVersion = PowerPoint.PpHTMLVersion.ppHTMLv4;
            pptApp.DefaultWebOptions.AllowPNG = Microsoft.Office.Core.MsoTriState.msoFalse;
            pptApp.DefaultWebOptions.RelyOnVML = Microsoft.Office.Core.MsoTriState.msoFalse;
            pptApp.DefaultWebOptions.SaveNewWebPagesAsWebArchives = Microsoft.Office.Core.MsoTriState.msoTrue;
            pptApp.DefaultWebOptions.TargetBrowser = Microsoft.Office.Core.MsoTargetBrowser.msoTargetBrowserIE4;
            pptApp.DefaultWebOptions.OrganizeInFolder = Microsoft.Office.Core.MsoTriState.msoTrue;
            pptApp.DefaultWebOptions.UseLongFileNames = Microsoft.Office.Core.MsoTriState.msoTrue;
            pptApp.DefaultWebOptions.UpdateLinksOnSave =Microsoft.Office.Core.MsoTriState.msoTrue;
            pptApp.DefaultWebOptions.CheckIfOfficeIsHTMLEditor = Microsoft.Office.Core.MsoTriState.msoTrue;

            pptApp.DefaultWebOptions.ScreenSize = Microsoft.Office.Core.MsoScreenSize.msoScreenSize800x600;
            pptApp.DefaultWebOptions.Encoding = Microsoft.Office.Core.MsoEncoding.msoEncodingWestern;
        }

        #endregion
    }
}
