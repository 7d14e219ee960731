/*
 * Drives one Word automation instance for document compression. It starts a hidden Word, applies
 * fixed application and web-save settings, hands the application to a WRDCompInterface engine,
 * then restores the settings and shuts Word down. CompressDocument is the entry point: it calls
 * Initialise when no live instance exists, runs the engine, and turns any thrown exception into a
 * result that points at the unchanged input file. It then ends with Dispose, which nulls wrdApp,
 * so the next call starts Word again. The WRDAPPConfig and WebOptions structs hold the settings
 * captured before they are overwritten, and Dispose writes them back.
 */
using System;
using System.IO;
using Microsoft.Office.Core;
using JaltaTia.CommonLibrary;
using JaltaTia.CommonLibrary.CompEngineUtil;
using JaltaTia.WRDCompLibrary.Globals;
using System.Security.Permissions;
using System.Windows.Forms;
using System.Diagnostics;
using System.Runtime.InteropServices;
using Word = Microsoft.Office.Interop.Word;

namespace JaltaTia.WRDCompLibrary
{
	/// <summary>
	/// Through a LinkDemand, any code linking to this class must carry the strong-name identity
	/// given by this public key.
	/// </summary>
	[StrongNameIdentityPermissionAttribute(SecurityAction.LinkDemand, PublicKey = "00240000048000009400000006020000002400005253413100040000010001002709CE6F2693CF0ACA86EBA8D7F92DF55F94923BBC620BCB365F8478CCA38305A65B21B9ECE9FA023D6746C0829C13F2F3623F5B15AC3473D71FD3518BBC6A2A69F1FE69A35C1CF643D50C575B51CF965C247566D6E3A7654F4901BFF8CE5139EC4BA0DC2DE772E5C0342E27A8B576633455B5D20F13FB9EA63A2E4D30C3F7CB")]
	public class WRDCompManager : OfficeCompEngineManager
	{
		/// <summary>
		/// The live Word instance. It is null before Initialise and after Dispose, and
		/// CompressDocument tests it to decide whether to start Word.
		/// </summary>
		private Word.Application wrdApp;
		/// <summary>
		/// Settings read from Word before Initialise overwrites them; Dispose writes them back.
		/// </summary>
		private WRDAPPConfig stAPPConfig;
		private WRDCompInterface wrdCompEngine;
		/// <summary>
		/// Whether any winword process existed when Initialise began.
		/// </summary>
		private bool blWRDOpenPreInit;
		private WebOptions myWebOptions;

		/// <summary>
		/// Setting this also sets the static WRDCompInterface.KillEngine, which is shared by every
		/// engine instance, so a running compression sees the request. Reading returns only the
		/// base value.
		/// </summary>
		public bool StopCompression {
			set {
				WRDCompInterface.KillEngine = value;
				base.StopCompression = value;
			}
			get {
				return base.StopCompression;
			}
		}

		public static string LibraryVersion {
			get {
				return WRDCompInterface.WRDLibraryVersion;
			}
		}

		/// <summary>
		/// The last path segment of the temp dir is used as an identifier, and sibling folders
		/// containing it are deleted. Only that last segment is cut off to give their parent, so
		/// a parent folder whose name contains the same text is kept in the path.
		/// </summary>
		public WRDCompManager(CompConfig engineConfig, bool blPerformCompressionLogging, string strTempDir, bool blAllowKillOfOfficeApps) : base(blPerformCompressionLogging, strTempDir, engineConfig, blAllowKillOfOfficeApps){

			//Delete old Temp Dirs
			string strOldFileName = CommonUtil.GetFileOrFolderName(strTempDir).ToLower();
			// For example, C:\Temp\run42 gives the name run42 and the parent C:\Temp\, and the
			// lower-cased name is the identifier matched below.
			string strNewFileDir = strTempDir.Substring(0, strTempDir.Length - CommonUtil.GetFileOrFolderName(strTempDir).Length);
			CommonUtil.DeleteAllSubFoldersContainingIdent(strNewFileDir, strOldFileName);

			// This is a static flag on WRDCompInterface, so the last manager constructed sets it
			// for all engines.
			WRDCompInterface.AllowKillOfWord = blAllowKillOfOfficeApps;
			
		}

		//Opens WORD
		public void Initialise() {
			// Recorded before the kill below, because afterwards no process would be found.
			blWRDOpenPreInit = IsWordOpen();

			//first, close office apps
			CloseWordIfOpen(AllowKillOfOfficeApp);
			
			//Call Base Initialise
			base.Initialise();

			//Open Word
			CommonUtil.WriteCompressionMsg("\t Starting Word");
			wrdApp = null;
			// Starts a new Word instance through COM, which stays in wrdApp until Dispose.
			wrdApp = new Word.ApplicationClass();

			// These snapshots must be taken before SetWebOptionsToValue and the assignments below;
			// otherwise Dispose would restore the forced values.
			stAPPConfig = GetAppConfig(wrdApp);
			myWebOptions = GetWebOptions(wrdApp);

			//Set some defualts
			SetWebOptionsToValue(wrdApp);
			// Word is run with no alerts, no redraw and no window. Proofing, pagination and
			// background save are off, and units are points, so sizes exchanged with Word are in
			// points.
			wrdApp.DisplayAlerts = Word.WdAlertLevel.wdAlertsNone;
			wrdApp.ScreenUpdating = false;
			wrdApp.Visible = false;
			wrdApp.Options.CheckGrammarAsYouType = false;
			wrdApp.Options.CheckGrammarWithSpelling = false;
			wrdApp.Options.CheckSpellingAsYouType = false;
			wrdApp.Options.ShowFormatError = false;
			wrdApp.Options.BackgroundSave = false;
			wrdApp.Options.Pagination = false;
			wrdApp.Options.ConfirmConversions = false;
            wrdApp.Options.MeasurementUnit = Word.WdMeasurementUnits.wdPoints;

			//Check office version
			if(!IsOfficeVersionValid(wrdApp.Version)) {
				System.Windows.Forms.Application.Exit();
			}

			// Process priority is lowered only when killing Word is allowed.
			if(AllowKillOfOfficeApp) {
				CommonUtil.SetProcessPriorityLevel("winword", ProcessPriorityClass.Idle);
			}
			IsActive = true;
		}

		public void Dispose() {
			//Call Base Dispose (fires OnComplete event)
			base.Dispose();
			IsActive = false;
			CommonUtil.WriteCompressionMsg("\t Killing Word");
			if(wrdApp != null) {
				try {
					//Reset Word Settings
					SetAppConfig(wrdApp, stAPPConfig);
					SetWebOptions(wrdApp, myWebOptions);

					//Close off the Word instance
					object objFalse = false;
					((Word._Application) wrdApp).Quit(ref objFalse, ref objFalse, ref objFalse);
					// When Word may not be killed, the COM reference is released and two
					// collect-and-finalize passes let remaining wrappers drop their references, so
					// the process can end on its own. When killing is allowed, CloseWordIfOpen
					// below ends it instead.
					if(!AllowKillOfOfficeApp) {
						if (Marshal.IsComObject(wrdApp)) Marshal.ReleaseComObject(wrdApp);
						GC.Collect();
						GC.WaitForPendingFinalizers();
						GC.Collect();
						GC.WaitForPendingFinalizers();
					}					
				}
				catch {
				}

				// Set to null even if restoring or Quit threw, so the next CompressDocument starts
				// a new instance.
				wrdApp = null;
				CloseWordIfOpen(AllowKillOfOfficeApp);
			}


			CommonUtil.WriteCompressionMsg("\t Clearing TFI");
			// Runs even when wrdApp was already null.
			ClearTFIFiles();
		}
		
		/// <summary>
		/// Builds a fatal AbandoningCompression exception and returns it without throwing.
		/// </summary>
		public Exception GetAbandonedException() {
			return new WRDException(CEngineFatalExpType.AbandoningCompression);
		}

		/// <summary>
		/// Word is started on the first call, and again whenever the previous instance is gone or
		/// fails the responsiveness probe.
		/// </summary>
		public WRDCompLibraryResultArgs CompressDocument(string strPresInputPath, string strPresOutputPath) {

			//If Word is not alive
			if(wrdApp == null || !IsWRDResponsive()) {
				CommonUtil.WriteCompressionMsg("\r\n\r\nWRDComp Man - Initialising");
				Initialise();
			}
			IsActive = true;

			// The paths are written into the shared engineConfig before the engine is built,
			// because the engine receives that object.
			engineConfig.InputFolderPath = strPresInputPath;
			engineConfig.OutputFolderPath = strPresOutputPath;
			
			//Instantiate new compression Engine Instance
			WRDCompLibraryResultArgs ceArgs = new WRDCompLibraryResultArgs();
			try {
                CommonUtil.WriteCompressionMsg("\r\nInit WRDCompI");

				//Compress
				CommonUtil.WriteCompressionMsg("\r\n*****************************************************\r\nCompressing...");
				// A fresh engine is created on every call and wired to this manager's progress
				// handlers.
				wrdCompEngine = new WRDCompInterface(wrdApp, engineConfig, strTempDir);
				wrdCompEngine.OnShapeCounted += new myIntDel(myCompEngine_OnObjectCounted);
				wrdCompEngine.OnShapeCompressed += new myIntDel(myCompEngine_OnObjectCompressed);
				
				ceArgs = wrdCompEngine.CompressDocument();

			}
			catch(Exception expGen) {
				// On any exception the result describes the input as the output: IsOriginal is
				// true and both lengths equal the input file size.
				ceArgs.FatalException = expGen;
                ceArgs.OutputFileName = strPresInputPath;
                ceArgs.IsOriginal = true;
                ceArgs.OldFileLength = CommonUtil.GetFileSizeBytes(strPresInputPath);
                ceArgs.NewFileLength = ceArgs.OldFileLength;
			}

		    CommonUtil.WriteCompressionMsg("\r\n*****************************************************\r\nDisposing WRDCompL");
			// The engine may report a new temp folder, which is then used by the deletion below
			// and by later calls.
			if(ceArgs.NewTempFolderLocation != null && ceArgs.NewTempFolderLocation != "") {
				strTempDir = ceArgs.NewTempFolderLocation;
			}
			// On this path Dispose runs here and again at the end. The second call finds wrdApp
			// null and skips Quit, but still calls base.Dispose and ClearTFIFiles.
			if(ceArgs.FatalException != null) {
				CommonUtil.WriteCompressionMsg("\r\nFAILED - Exp occured");
				//Dispose of Objects					
				Dispose();
				
				//Only delete temp dir if fatal exp occured and not debugging
				if(!PerformCompressionDebugging) {
					try {
						// A deletion failure is handed to LogIfRequired instead of being thrown,
						// so the result still reaches the caller.
						CommonUtil.DeleteTempDir(strTempDir);
					} catch(Exception expDel) {
						new WRDException(CEngineFatalExpType.FailedToDeleteTempDir, expDel).LogIfRequired();
					}
				}

				//Clear the progress bar
				myCompEngine_OnObjectCompressed(-1);


                // if the user abandons compression, remove the exception and allow compression session to end
                string strStopMessage = "Stoping Execution";
                // Cancellation is recognised only by this exact message on the exception or its
                // direct inner exception. A match turns the failure into a canceled result with
                // NewFileLength -1 and no exception.
                if ((ceArgs.FatalException.Message == strStopMessage) || ((ceArgs.FatalException.InnerException != null) && (ceArgs.FatalException.InnerException.Message == strStopMessage)))
                {
                    ceArgs.FatalException = null;
                    ceArgs.NewFileLength = -1;
                    ceArgs.IsCanceled = true;
                }
                else
                {
                    wrdApp = null;
                }                
                            
			}
			
			//Dispose of Objects					
			CommonUtil.WriteCompressionMsg("\r\nComp Man - Disposing");
			Dispose();

			CommonUtil.WriteCompressionMsg("\r\nDisposed");

			return ceArgs;
		}


		/// <summary>
		/// Holds the nine Options fields and DisplayAlerts values that Initialise overwrites;
		/// GetAppConfig and SetAppConfig copy the same nine fields in each direction.
		/// </summary>
		internal struct WRDAPPConfig {
			internal Word.WdMeasurementUnits MeasurementUnit;
			internal Word.WdAlertLevel DisplayAlerts;
			internal bool CheckGrammarAsYouType;
			internal bool CheckGrammarWithSpelling;
			internal bool CheckSpellingAsYouType;
			internal bool ShowFormatError;
			internal bool BackgroundSave;
			internal bool ConfirmConversions;
			internal bool Pagination;
		}

		private WRDAPPConfig GetAppConfig(Word.Application wrdApp) {
			WRDAPPConfig myStruct = new WRDAPPConfig();
			myStruct.BackgroundSave = wrdApp.Options.BackgroundSave;
			myStruct.MeasurementUnit = wrdApp.Options.MeasurementUnit;
			myStruct.CheckGrammarAsYouType = wrdApp.Options.CheckGrammarAsYouType;
			myStruct.CheckGrammarWithSpelling = wrdApp.Options.CheckGrammarWithSpelling;
			myStruct.CheckSpellingAsYouType = wrdApp.Options.CheckSpellingAsYouType;
			myStruct.ShowFormatError = wrdApp.Options.ShowFormatError;
			myStruct.ConfirmConversions = wrdApp.Options.ConfirmConversions;
			myStruct.Pagination = wrdApp.Options.Pagination;
			myStruct.DisplayAlerts = wrdApp.DisplayAlerts;
			return myStruct;
		}
		private void SetAppConfig(Word.Application wrdApp, WRDAPPConfig appConfig) {
			wrdApp.Options.BackgroundSave = appConfig.BackgroundSave;
			wrdApp.Options.MeasurementUnit = appConfig.MeasurementUnit;
			wrdApp.Options.CheckGrammarAsYouType = appConfig.CheckGrammarAsYouType;
			wrdApp.Options.CheckGrammarWithSpelling = appConfig.CheckGrammarWithSpelling;
			wrdApp.Options.CheckSpellingAsYouType = appConfig.CheckSpellingAsYouType;
			wrdApp.Options.ShowFormatError = appConfig.ShowFormatError;
			wrdApp.Options.ConfirmConversions = appConfig.ConfirmConversions;
			wrdApp.Options.Pagination = appConfig.Pagination;
			wrdApp.DisplayAlerts = appConfig.DisplayAlerts;
		}

		/// <summary>
		/// Holds Word's default web options, the settings applied when saving as a web page;
		/// GetWebOptions and SetWebOptions copy all fourteen fields.
		/// </summary>
		internal struct WebOptions {
			internal Word.WdBrowserLevel BrowserLevel;
			internal MsoTargetBrowser TargetBrowser;
			internal bool OptimizeForBrowser;
			internal bool RelyOnCSS;
			internal bool RelyOnVML;
			internal bool AllowPNG;
			internal bool SaveNewWebPagesAsWebArchives;
			internal bool OrganizeInFolder;
			internal bool UseLongFileNames;
			internal bool UpdateLinksOnSave;
			internal bool CheckIfOfficeIsHTMLEditor;
			internal bool CheckIfWordIsDefaultHTMLEditor;
			internal MsoScreenSize ScreenSize;
			internal int PixelsPerInch;
		}
			internal WebOptions GetWebOptions(Word.Application wrdApp) {
			WebOptions myStruct = new WebOptions();
			// DefaultWebOptions() is called once per property, so each read is a separate COM
			// call.
			myStruct.BrowserLevel = wrdApp.DefaultWebOptions().BrowserLevel;
			myStruct.TargetBrowser = wrdApp.DefaultWebOptions().TargetBrowser;
			myStruct.OptimizeForBrowser = wrdApp.DefaultWebOptions().OptimizeForBrowser;
			myStruct.RelyOnCSS = wrdApp.DefaultWebOptions().RelyOnCSS;
			myStruct.RelyOnVML = wrdApp.DefaultWebOptions().RelyOnVML;
			myStruct.AllowPNG = wrdApp.DefaultWebOptions().AllowPNG;
			myStruct.SaveNewWebPagesAsWebArchives = wrdApp.DefaultWebOptions().SaveNewWebPagesAsWebArchives;
			myStruct.OrganizeInFolder = wrdApp.DefaultWebOptions().OrganizeInFolder;
			myStruct.UseLongFileNames= wrdApp.DefaultWebOptions().UseLongFileNames;
			myStruct.UpdateLinksOnSave = wrdApp.DefaultWebOptions().UpdateLinksOnSave;
			myStruct.CheckIfOfficeIsHTMLEditor = wrdApp.DefaultWebOptions().CheckIfOfficeIsHTMLEditor;
			myStruct.CheckIfWordIsDefaultHTMLEditor = wrdApp.DefaultWebOptions().CheckIfWordIsDefaultHTMLEditor;
			myStruct.ScreenSize = wrdApp.DefaultWebOptions().ScreenSize;
			myStruct.PixelsPerInch = wrdApp.DefaultWebOptions().PixelsPerInch;
			return myStruct;
		}
		internal void SetWebOptions(Word.Application wrdApp, WebOptions myWebOptions) {
			wrdApp.DefaultWebOptions().BrowserLevel = myWebOptions.BrowserLevel;
			wrdApp.DefaultWebOptions().TargetBrowser = myWebOptions.TargetBrowser;
			wrdApp.DefaultWebOptions().OptimizeForBrowser = myWebOptions.OptimizeForBrowser;
			wrdApp.DefaultWebOptions().RelyOnCSS = myWebOptions.RelyOnCSS;
			wrdApp.DefaultWebOptions().RelyOnVML = myWebOptions.RelyOnVML;
			wrdApp.DefaultWebOptions().AllowPNG = myWebOptions.AllowPNG;
			wrdApp.DefaultWebOptions().SaveNewWebPagesAsWebArchives = myWebOptions.SaveNewWebPagesAsWebArchives;
			wrdApp.DefaultWebOptions().OrganizeInFolder = myWebOptions.OrganizeInFolder;
			wrdApp.DefaultWebOptions().UseLongFileNames= myWebOptions.UseLongFileNames;
			wrdApp.DefaultWebOptions().UpdateLinksOnSave = myWebOptions.UpdateLinksOnSave;
			wrdApp.DefaultWebOptions().CheckIfOfficeIsHTMLEditor = myWebOptions.CheckIfOfficeIsHTMLEditor;
			wrdApp.DefaultWebOptions().CheckIfWordIsDefaultHTMLEditor = myWebOptions.CheckIfWordIsDefaultHTMLEditor;
			wrdApp.DefaultWebOptions().ScreenSize = myWebOptions.ScreenSize;
			wrdApp.DefaultWebOptions().PixelsPerInch = myWebOptions.PixelsPerInch;
		}
		/// <summary>
		/// These forced values are applied during Initialise: CSS on, VML and PNG off, 800x600 at
		/// 96 pixels per inch, and web archives saved with long file names inside folders.
		/// </summary>
		internal void SetWebOptionsToValue(Word.Application wrdApp) {
			wrdApp.DefaultWebOptions().BrowserLevel = Word.WdBrowserLevel.wdBrowserLevelV4;
			wrdApp.DefaultWebOptions().TargetBrowser = Microsoft.Office.Core.MsoTargetBrowser.msoTargetBrowserIE4;
			wrdApp.DefaultWebOptions().OptimizeForBrowser = false;
			wrdApp.DefaultWebOptions().RelyOnCSS = true;
			wrdApp.DefaultWebOptions().RelyOnVML = false;
			wrdApp.DefaultWebOptions().AllowPNG = false;
			wrdApp.DefaultWebOptions().SaveNewWebPagesAsWebArchives = true;
			wrdApp.DefaultWebOptions().OrganizeInFolder = true;
			wrdApp.DefaultWebOptions().UseLongFileNames= true;
			wrdApp.DefaultWebOptions().UpdateLinksOnSave = true;
			wrdApp.DefaultWebOptions().CheckIfOfficeIsHTMLEditor = true;
			wrdApp.DefaultWebOptions().CheckIfWordIsDefaultHTMLEditor = true;
			wrdApp.DefaultWebOptions().ScreenSize = Microsoft.Office.Core.MsoScreenSize.msoScreenSize800x600;
			wrdApp.DefaultWebOptions().PixelsPerInch = 96;
		}



		/// <summary>
		/// Any cheap call serves as a liveness probe. The result is discarded; only whether the COM
		/// call throws matters.
		/// </summary>
		private bool IsWRDResponsive() {
			try {
				wrdApp.PointsToCentimeters(12.6f);
			} catch {
				return false;
			}
			return true;
		}

		/// <summary>
		/// True if any winword process exists, including ones this manager did not start.
		/// </summary>
		private bool IsWordOpen() {
			return  System.Diagnostics.Process.GetProcessesByName("winword").Length > 0;
		}

		/// <summary>
		/// When allowed, this kills every winword process found by name, not only the one started
		/// here. A process that cannot be killed, for example one that has already exited, is
		/// skipped.
		/// </summary>
		public static void CloseWordIfOpen(bool blAllowClose) {
			if(blAllowClose) {
				foreach(Process myProcess in System.Diagnostics.Process.GetProcessesByName("winword")) {
					try {
						myProcess.Kill();
					}
					catch(Exception) {
					}					
				}
			}
		}

		private void ClearTFIFiles() {
			// Deletes the Content.MSO and Content.Word folders under the user's internet cache. A
			// missing folder is skipped, and a failed delete, for example a file still in use, is
			// ignored.
			string strInternet = Environment.GetFolderPath(Environment.SpecialFolder.InternetCache);
			string strContentWordFolder = strInternet + "\\Content.Word";
			string strContentMSOFolder = strInternet + "\\Content.MSO";
			if (Directory.Exists(strContentMSOFolder)) {
				try {
					Directory.Delete(strContentMSOFolder, true);
				}
				catch {
				}
			}
			if(Directory.Exists(strContentWordFolder)) {
				try {
					Directory.Delete(strContentWordFolder, true);
				}
				catch {
				}
			}


		}
	}
}
