/*
 * Runs one compression pass over a Word document through Word automation. The constructor copies
 * the input into a temp folder, opens it, records and changes view settings, rejects form-field or
 * comment protection and turns off revision tracking. CompressDocument then reads custom
 * properties to decide whether to work at all. If it does, it saves the document as HTML and
 * reopens it, through a .doc copy when the input is .docx. It hands main-body and header/footer
 * shapes to WRDUtilFunctions.ScanHTMLAndCompressDocument, stamps level and date properties, and
 * saves to the output path. Much state is shared through static CompressionConfig fields, so the
 * constructor must run before CompressDocument, and a static stop flag is checked at fixed points.
 */
#region C# Declarations
using System;
using System.Linq;
using System.Diagnostics;
using System.Reflection;
using System.Windows.Forms;
using System.Security.Permissions;
#endregion

#region Library Declarations
using JaltaTia.CommonLibrary;
using JaltaTia.WRDCompLibrary.Globals;
using JaltaTia.WRDCompLibrary.Compression;
using Microsoft.Office.Interop.Word;
using Word = Microsoft.Office.Interop.Word;
using CompEngineUtil = JaltaTia.CommonLibrary.CompEngineUtil;
#endregion

namespace JaltaTia.WRDCompLibrary
{
    /// <summary>
    /// A link demand: whatever code links directly to this class must carry the strong-name
    /// identity with this public key, and the check is made when the caller is compiled rather than
    /// on each call.
    /// </summary>
    [StrongNameIdentityPermission(SecurityAction.LinkDemand, PublicKey = "00240000048000009400000006020000002400005253413100040000010001002709CE6F2693CF0ACA86EBA8D7F92DF55F94923BBC620BCB365F8478CCA38305A65B21B9ECE9FA023D6746C0829C13F2F3623F5B15AC3473D71FD3518BBC6A2A69F1FE69A35C1CF643D50C575B51CF965C247566D6E3A7654F4901BFF8CE5139EC4BA0DC2DE772E5C0342E27A8B576633455B5D20F13FB9EA63A2E4D30C3F7CB")]
    internal class WRDCompInterface
    {
        #region Private Fields
        /// <summary>
        /// The Word instance passed in by the caller. This class changes its ScreenUpdating and
        /// Options settings.
        /// </summary>
        private Word.Application wrdApp;
        /// <summary>
        /// The working document. CompressDocument closes it and replaces it with a reopened one,
        /// and CloseDocument sets it to null, which turns a later close into a no-op.
        /// </summary>
        private Word.Document wrdCurrentDoc;
        /// <summary>
        /// Starts as the configured input path. CopyLocalAndOpenDocument takes it by ref and may
        /// replace it, so later size, copy and write-time checks use whatever path it leaves here.
        /// </summary>
        private string strInputFileName;
        private string strOutputFileName;
        /// <summary>
        /// Size in bytes of the input, read after it is opened. SaveDocument uses it as the
        /// baseline for the reduction figure and as OldFileLength.
        /// </summary>
        private long lInitialSize;
        /// <summary>
        /// Type.Missing, passed by ref for every optional COM argument that is left at Word's
        /// default.
        /// </summary>
        private static object missingValue = Type.Missing;
        /// <summary>
        /// Static, so a stop requested through KillEngine reaches whichever instance is running.
        /// KillIfRequired clears it when it throws.
        /// </summary>
        private static bool stopExecution;
        private bool inputEqualsOutput;
        private string strDocName;
        private string strAppDir;
        /// <summary>
        /// Running count of compressed shapes reported through OnShapeCompressed. It is zeroed only
        /// in the constructor.
        /// </summary>
        private int intCurrentCompShapeCount;
        /// <summary>
        /// Set when the first temp folder could not be created and a folder with "_" appended was
        /// used instead. CompressDocument then puts that folder into the result.
        /// </summary>
        private bool blIsUsingNewTempDir;
        /// <summary>
        /// The time written into the compression date property. After a successful save it also
        /// becomes the output file's last write time.
        /// </summary>
        private DateTime dtCompDateTime;

        /// <summary>
        /// These three view settings are captured in the constructor before it changes the view,
        /// and are put back just before the final save.
        /// </summary>
        private Word.WdViewType myViewType;
        private int intViewPercentage;
        private bool blShowPicturePlaceHolders;
        /// <summary>
        /// Taken from the window caption. When it is true, SaveDocument does not call Convert on a
        /// .docx input.
        /// </summary>
        private bool blInCompatibilityMode;
        #endregion

        #region Private Properties
        /// <summary>
        /// Write-only. Setting it requests a stop, or clears a request, in both this class and
        /// WRDUtilFunctions, so work in either can see it. Here only KillIfRequired reads the flag.
        /// </summary>
        internal static bool KillEngine
        {
            set
            {
                stopExecution = value;
                WRDUtilFunctions.blStopExecution = value;
            }
        }

        /// <summary>
        /// Version of the executing assembly. It is stored after the colon in the level property,
        /// and ContinueCompression compares it with the stored one.
        /// </summary>
        internal static String WRDLibraryVersion
        {
            get
            {
                return CommonUtil.GetAssemblyVersion(System.Reflection.Assembly.GetExecutingAssembly());
            }
        }

        /// <summary>
        /// Word 2007 reports its version as "12.0". Equality with the parsed version picks exactly
        /// that release, and "&gt;=" picks it and every later one.
        /// </summary>
        internal const float WORD_2007_VERSION = 12;
        /// <summary>
        /// When true, CompressDocument lowers the priority of processes named winword to Idle
        /// before it starts.
        /// </summary>
        internal static bool blAllowKillOfWord = false;
        internal static bool AllowKillOfWord
        {
            set
            {
                blAllowKillOfWord = value;
            }
            get
            {
                return blAllowKillOfWord;
            }
        }
        #endregion
        #region Constructors

        /// <summary>
        /// The order matters: config and temp folder first, then copy and open, view changes, the
        /// protection check, revision tracking and the remaining settings. Any failure closes the
        /// opened document without saving. A WRDException is rethrown and anything else is wrapped
        /// as Unknown.
        /// </summary>
        internal WRDCompInterface(Word.Application docApplication, CompConfig myConfig, String strTempDir)
        {
            try
            {
                // Clears a stop request left over from an earlier run so that it cannot end this
                // one.
                stopExecution = false;
                wrdApp = docApplication;
                // Turned off for the whole run; nothing in this class turns it back on.
                wrdApp.ScreenUpdating = false;

                #region Initialization of Paths and Temp Dir
                strInputFileName = myConfig.InputFolderPath;
                strOutputFileName = myConfig.OutputFolderPath;
                blIsUsingNewTempDir = false;

                // These static settings are shared by the rest of the library for this run, so
                // each new instance overwrites the previous run's values.
                CompressionConfig.TempFolder = strTempDir;
                CompressionConfig.InputDocument = strInputFileName;
                CompressionConfig.OutputDocument = strOutputFileName;
                // Fixed here rather than taken from the config.
                CompressionConfig.OutputImageDPI = 72;
                // Log files go into a "Log" folder under the application path.
                CompressionConfig.strErrorLogDir = CommonUtil.GetApplicationPath() + @"Log\";
                CompressionConfig.strKnownErrorLogPath = "WRDCompLib_KnownErrorLog.txt";
                CompressionConfig.strUnknownErrorLogPath = "WRDCompLib_ErrorLog.txt";
                // Word writes its version with a dot, such as "12.0", whatever the culture.
                CompressionConfig.fltWRDVersionNumber = float.Parse(wrdApp.Version, System.Globalization.CultureInfo.InvariantCulture);
                CompressionConfig.wrdApp = wrdApp;

                //Check temporary directory exists/available:
                try
                {
                    CommonUtil.WriteCompressionMsg("\r\n\r\nRefreshing Temp Directory");
                    // Any failure here falls into the catch below, which tries once more with a
                    // different name.
                    CommonUtil.CreateTempDir(CompressionConfig.TempFolder);
                }
                catch (Exception ex)
                {
                    CommonUtil.WriteCompressionMsg("\tFailed");
                    WRDException WRD_DirAccessEx = new WRDException(CompEngineUtil.CEngineFatalExpType.FailedToCreateTempDir, ex, CompressionConfig.TempFolder);
                    // The retry below only runs when ThrowAndLogIfRequired returns, that is, when
                    // this failure is not treated as fatal.
                    WRD_DirAccessEx.ThrowAndLogIfRequired();

                    //Wasn't fatal, try with alternative dir:
                    CompressionConfig.TempFolder = CompressionConfig.TempFolder + @"_";
                    try
                    {
                        CommonUtil.WriteCompressionMsg("\tAppending '_' and Recreating");
                        CommonUtil.CreateTempDir(CompressionConfig.TempFolder);

                        // Reaches CompressDocument, which reports the changed folder to the caller
                        // through the result.
                        blIsUsingNewTempDir = true;
                        //If we get here, not fatal, need to return a new temp dir to the Compression Engine
                    }
                    catch (Exception exRetry)
                    {
                        // A second failure is always thrown, and the outer catch turns it into a
                        // close followed by a rethrow.
                        throw new WRDException(CompEngineUtil.CEngineFatalExpType.FailedToCreateTempDir, exRetry, CompressionConfig.TempFolder);
                    }
                }

                inputEqualsOutput = strInputFileName.Equals(strOutputFileName);
                // The output path is made writable before anything is saved to it.
                CommonUtil.MakeNotReadOnly(strOutputFileName);
                #endregion

                #region Copy and Open Doc (as doc)
                CommonUtil.WriteCompressionMsg("\r\n\r\nCopy and Open");
                // strInputFileName goes by ref, so after this call it holds whatever path
                // CopyLocalAndOpenDocument chose to leave.
                wrdCurrentDoc = WRDUtilFunctions.CopyLocalAndOpenDocument(wrdApp, CompressionConfig.TempFolder, ref strInputFileName);
                CompressionConfig.wrdActiveDocument = wrdCurrentDoc;
                #endregion
                #region Doc Settings
                //Change Docs View Type:
                myViewType = wrdCurrentDoc.ActiveWindow.View.Type;
                intViewPercentage = wrdCurrentDoc.ActiveWindow.View.Zoom.Percentage;
                blShowPicturePlaceHolders = wrdCurrentDoc.ActiveWindow.View.ShowPicturePlaceHolders;

                // Normal view with drawings shown and picture placeholders off is the view the
                // rest of the setup works in.
                wrdCurrentDoc.ActiveWindow.View.Type = Word.WdViewType.wdNormalView;
                wrdCurrentDoc.ActiveWindow.View.ShowDrawings = true;
                wrdCurrentDoc.ActiveWindow.View.ShowPicturePlaceHolders = false;

                // Background pagination is switched off in Word's application options.
                wrdApp.Options.Pagination = false;

                #region Is PWProtected
                // Throwing here lands in the WRDException catch below, which closes the document
                // before rethrowing.
                if (IsProtectedDocument(wrdCurrentDoc))
                {
                    throw new WRDException(CompEngineUtil.CEngineFatalExpType.InputFileProtected);
                }
                #endregion

                #region Remove tracked Revisions
                // Only a document with tracking on is changed and saved. Setting the flag stops
                // new changes being recorded from this point.
                if (wrdCurrentDoc.TrackRevisions)
                {
                    wrdCurrentDoc.TrackRevisions = false;
                    CommonUtil.WriteCompressionMsg("\r\nRemoving Tracked Revisions");

                    wrdCurrentDoc.Save();
                }
                #endregion
                #endregion



                // Must run before CompressDocument, which reads CompressionQuality when it checks
                // the compression history.
                SetCompConfig(myConfig);    //Shapefunctions need this

                // The size is read from the path left by CopyLocalAndOpenDocument.
                lInitialSize = CommonUtil.GetFileSizeBytes(strInputFileName);
                strDocName = wrdCurrentDoc.Name;
                strAppDir = CommonUtil.GetApplicationPath();
                intCurrentCompShapeCount = 0;

                // Lower-cased first, so ".DOCX" also counts. Any other extension is treated as
                // .doc.
                if (System.IO.Path.GetExtension(strInputFileName).ToLower() == ".docx")
                {
                    CompressionConfig.blInputIsDOCX = true;
                }
                else
                {
                    CompressionConfig.blInputIsDOCX = false;
                }

                // A window caption such as "Report.docx [Compatibility Mode]" sets the flag. The
                // match ignores case.
                if (wrdCurrentDoc.ActiveWindow.Caption.ToLower().Contains("[compatibility mode]"))
                {
                    blInCompatibilityMode = true;
                }
                else
                {
                    blInCompatibilityMode = false;
                }

                // A stop requested during setup throws a plain Exception here. The general catch
                // closes the document and wraps it as Unknown.
                KillIfRequired();
            }
            catch (WRDException WRDExp)
            {
                // The document is closed without saving before the exception moves on, so no copy
                // stays open in Word.
                CloseDocument(false);
                throw WRDExp;
            }
            catch (System.Exception ex)
            {
                CloseDocument(false);
                throw new WRDException(CompEngineUtil.CEngineFatalExpType.Unknown, ex);
            }
        }
        #endregion

        #region Internal Methods
        /// <summary>
        /// Runs the whole compression and never throws for a failure inside its try. Such failures
        /// end up in FatalException of the returned result, so callers must check that field. The
        /// document is closed when it returns.
        /// </summary>
        internal WRDCompLibraryResultArgs CompressDocument()
        {
            if (AllowKillOfWord)
            {
                // Only done when AllowKillOfWord is set. This affects every process named winword,
                // not only the one behind wrdApp.
                CommonUtil.SetProcessPriorityLevel("winword", ProcessPriorityClass.Idle);
            }

            WRDCompLibraryResultArgs resArgs = new WRDCompLibraryResultArgs();
            // Zero means "no output saved yet". The catch uses it to decide whether the output
            // must be replaced with a copy of the input.
            resArgs.NewFileLength = 0;

            // Set before the try, so the caller learns of the changed temp folder even when
            // compression fails.
            if (blIsUsingNewTempDir)
            {
                resArgs.IsNewTempFolder = true;
                resArgs.NewTempFolderLocation = CompressionConfig.TempFolder;
            }

            try
            {
                // A first count of floating plus inline shapes. HandleDocument reports a fresh
                // total later.
                ShapeNumberTotal(wrdCurrentDoc.Shapes.Count +
                                    wrdCurrentDoc.InlineShapes.Count);

                CommonUtil.WriteCompressionMsg("\r\nChecking Compression History");
                // When this returns false the document is skipped, but it still gets a new date,
                // is saved and is closed below.
                if (ContinueCompression(wrdCurrentDoc,
                                        CompressionConfig.CompressionQuality,
                                        WRDCompInterface.WRDLibraryVersion))
                {
                    resArgs.IsAlreadyCompressed = false;

                    #region Perform intial csave as DOC to avoid unsupported image formats.
                    String strDOCLOC = "";
                    CommonUtil.WriteCompressionMsg("\r\n\r\nMaking_DOC_Temp_Copy");

                    // A fixed name inside the temp folder. A file left from an earlier run is
                    // deleted before the save.
                    String strNewInputInDOC = CompressionConfig.TempFolder + @"\TempConversionDoc1.doc";
                    if (CompressionConfig.blInputIsDOCX)
                    {
                        if (System.IO.File.Exists(strNewInputInDOC))
                        {
                            System.IO.File.Delete(strNewInputInDOC);
                        }
                        object objNewDOCLOC = strNewInputInDOC;
                        object objSaveFormat = Word.WdSaveFormat.wdFormatDocument;
                        // After SaveAs the open document refers to the new .doc file. That file is
                        // reopened below once the HTML save is done.
                        wrdCurrentDoc.SaveAs(ref objNewDOCLOC, ref objSaveFormat, ref missingValue, ref missingValue,
                            ref missingValue, ref missingValue, ref missingValue, ref missingValue, ref missingValue,
                            ref missingValue, ref missingValue, ref missingValue, ref missingValue,
                            ref missingValue, ref missingValue, ref missingValue);
                    }
                    CommonUtil.WriteCompressionMsg("\t - Done");
                    #endregion

                    #region Create Folder for Shape Processing + Get Folder for HTML Files
                    // The HTML copy that WRDUtilFunctions scans. Its companion files land in the
                    // folder set just below.
                    strDOCLOC = CompressionConfig.TempFolder + @"\MainDoc.html";     //Name of main HTML file:

                    #region Set Master Image Folder
                    // Passed as the ReadOnly argument of Documents.Open, so the reopened document
                    // can be saved.
                    object objReadOnly = false;

                    // The folder that goes with MainDoc.html. HandleHeaderFooter reads header.htm
                    // from it.
                    CompressionConfig.OutputHTMLFolder = GetTempHTMLFolder(strDOCLOC);
                    #endregion
                    #endregion

                    #region Save Doc + Reopen with Grouping of Shapes set to false (ensured only in Word 2007)
                    #region TEMP  Kill the popping up Key compatibility dialog box
                    JaltaTia.CommonLibrary.Compression.MsgBoxKiller objMK = null;

                    // Only for Word 2007 exactly. Document IDs are added, and a message box
                    // watcher is started before the HTML save so that it is running while that
                    // save happens.
                    if (CompressionConfig.fltWRDVersionNumber == WORD_2007_VERSION)
                    {
                        WRDUtilFunctions.AddDocumentIDs(wrdCurrentDoc);
                        objMK = new JaltaTia.CommonLibrary.Compression.MsgBoxKiller(5000);

                        JaltaTia.CommonLibrary.Compression.MsgBoxDetails objMKDetails = new JaltaTia.CommonLibrary.Compression.MsgBoxDetails(JaltaTia.CommonLibrary.Compression.MsgBoxType.Key_Compatibility_Check_Box);
                        objMK.AddMsgBox(objMKDetails);
                        objMK.Start();
                    }
                    #endregion

                    #region Save doccy to HTML

                    CommonUtil.WriteCompressionMsg("\r\n\r\nSaving HTML");
                    // Produces MainDoc.html and its files folder. Both the shape scan and the
                    // header/footer handling read them.
                    WRDUtilFunctions.SaveAsHTML(wrdCurrentDoc, strDOCLOC);
                    // A stop request after the HTML save throws into the catch below, which closes
                    // everything.
                    KillIfRequired();

                    // The document is closed without saving, so the state left by the HTML save is
                    // not kept. It is then reopened from a Word-format file.
                    CloseDocument(false);

                    object objLOC;
                    CommonUtil.WriteCompressionMsg("\r\n\r\nRe-Opening");
                    // .docx input reopens the temporary .doc made above; .doc input reopens the
                    // input path itself.
                    if (CompressionConfig.blInputIsDOCX)
                    {
                        CommonUtil.WriteCompressionMsg("\t- Temp Doc");
                        objLOC = strNewInputInDOC;
                    }
                    else
                    {
                        CommonUtil.WriteCompressionMsg("\t- Original");
                        objLOC = strInputFileName;
                    }

                    wrdCurrentDoc = wrdApp.Documents.Open(ref objLOC, ref missingValue,
                                        ref objReadOnly, ref missingValue, ref missingValue,
                                        ref missingValue, ref missingValue, ref missingValue,
                                        ref missingValue, ref missingValue, ref missingValue,
                                        ref missingValue, ref missingValue, ref missingValue,
                                        ref missingValue);

                    // The reopened document is saved straight away, before any shape work.
                    wrdCurrentDoc.Save();

                    #region Kill off msgbox thread
                    // The watcher stops only after the reopen and save. A collection is then
                    // forced, and finalizers are waited for.
                    if (objMK != null)
                    {
                        objMK.Abort();
                        objMK = null;
                        System.GC.Collect(); System.GC.WaitForPendingFinalizers();
                    }
                    #endregion

                    #endregion

                    CommonUtil.WriteCompressionMsg("\t - Done");

                    #endregion
                    #region Reset View Types
                    // The reopened document gets Normal view at 100% zoom, and its window is
                    // hidden while shapes are processed.
                    wrdCurrentDoc.ActiveWindow.View.Type = Word.WdViewType.wdNormalView;
                    wrdCurrentDoc.ActiveWindow.View.Zoom.Percentage = 100;
                    wrdCurrentDoc.ActiveWindow.Visible = false;
                    #endregion

                    //Reset certain Word App Config Settings:
                    #region Reset App Config.
                    wrdApp.Options.Pagination = false;
                    // These Word options are turned off for the rest of the run and are not put
                    // back here.
                    wrdApp.Options.AllowFastSave = false;
                    wrdApp.Options.CheckGrammarAsYouType = false;
                    wrdApp.Options.CheckGrammarWithSpelling = false;
                    wrdApp.Options.CheckSpellingAsYouType = false;
                    wrdApp.Options.ShowFormatError = false;
                    wrdApp.Options.BackgroundSave = false;
                    #endregion
                    
                    // The main body is the starting place for the shape functions.
                    ShapeFunctions.vwCurrentLocation = Word.WdSeekView.wdSeekMainDocument;
                    // Points the shared config at the reopened document, since the one stored by
                    // the constructor has been closed.
                    CompressionConfig.wrdActiveDocument = wrdCurrentDoc;
                    
                    CommonUtil.WriteCompressionMsg("\r\n\r\nCompressing Doc : " + strDocName);

                    // The temp documents must exist before any shape is handled and are closed
                    // once the headers and footers are done. The catch below also closes them when
                    // an error happens in between.
                    CreateTempDocs();           //Create Temp Staging For Docs
                    HandleDocument(strDOCLOC);  //HandleAllShapes of the Main Document
                    HandleHeaderFooter();       //Handle Any Headers/Footers
                    CloseTempDocs();            //close Temp Staging Docs; 
                    CommonUtil.WriteCompressionMsg("\r\n\r\nCompression Complete");

                    SetCompLevel(wrdCurrentDoc, CompressionConfig.CompressionQuality, WRDLibraryVersion);
                }
                else
                {
                    resArgs.IsAlreadyCompressed = true;
                    // Tells listeners, through a count of -1, that nothing remains to compress.
                    AllShapesCompressed();
                }

                CommonUtil.WriteCompressionMsg("\r\nSetting Date Time");
                  // Runs on both paths, so even a skipped document gets a new compression date and
                  // is saved.
                  SetCompDateTime(wrdCurrentDoc);

                  CommonUtil.WriteCompressionMsg("\r\nSaving to : " + strOutputFileName);
                  // The view captured by the constructor is restored before the save, so the
                  // output opens as the input did.
                  wrdCurrentDoc.ActiveWindow.View.Type = myViewType;
                wrdCurrentDoc.ActiveWindow.View.Zoom.Percentage = intViewPercentage;
                wrdCurrentDoc.ActiveWindow.View.ShowPicturePlaceHolders = blShowPicturePlaceHolders;

                // Writes the output and fills in sizes and reduction. It may instead replace the
                // output with a copy of the input.
                SaveDocument(ref resArgs);  //Save + Return Results

                CommonUtil.WriteCompressionMsg("\r\nClosing Document");
                // The document must be closed before the output file's write time is changed
                // below.
                CloseDocument(false);
                // The saved output gets the compression date stored in it as its write time, so
                // that ContinueCompression does not take this save for a later change.
                if (!resArgs.IsOriginal)
                {
                    System.IO.File.SetLastWriteTime(strOutputFileName, dtCompDateTime);
                }
                CommonUtil.WriteCompressionMsg("\r\nDocument Compressed by : " + resArgs.Reduction + "%");
            }
            catch (System.Exception ex)
            {
                try
                {
                    // Cleanup is best-effort. Each close does nothing when its document is already
                    // null, and any failure here becomes a FailedToResetInput exception.
                    CloseDocument(false);
                    CloseTempDocs();
                    // Only when an output was already saved is it overwritten with a copy of the
                    // input.
                    if (resArgs.NewFileLength != 0)
                    {
                        ResetInput(ref resArgs);
                    }
                }
                catch (System.Exception CleanUpEx)
                {
                    WRDException WRDCleanExp = new WRDException(CompEngineUtil.CEngineFatalExpType.FailedToResetInput, CleanUpEx);
                    WRDCleanExp.ThrowAndLogIfRequired();
                }

                // Anything that is not already a WRDException is wrapped as Unknown, so
                // FatalException always holds a WRDException.
                if (ex is WRDException == false)
                {
                    ex = new WRDException(CompEngineUtil.CEngineFatalExpType.Unknown, ex); 
                }
                resArgs.FatalException =  ex;
            }

            return resArgs;
        }
        #endregion

        #region Private Methods

        #region InitialEssentialCompressionMethods
        /// <summary>
        /// Does nothing when no document is open. Otherwise it closes the document, releases its
        /// COM wrapper and clears the field. Close failures come out as FailedToCloseInput.
        /// </summary>
        private void CloseDocument(bool blSaveChanges)
        {
            try
            {
                if (wrdCurrentDoc != null)
                {
                    object objOption = WdSaveOptions.wdDoNotSaveChanges;
                    object objOriginalFormat = missingValue;
                    object objRouteDocument = missingValue;
                    
                    if (blSaveChanges)
                    {
                        objOption = true;
                    }

                    wrdCurrentDoc.Close(ref objOption, ref objOriginalFormat, ref objRouteDocument);
                    // The runtime wrapper is released at once instead of waiting for garbage
                    // collection.
                    if (System.Runtime.InteropServices.Marshal.IsComObject(wrdCurrentDoc)) System.Runtime.InteropServices.Marshal.ReleaseComObject(wrdCurrentDoc);
                    // Clearing the field lets the constructor, CompressDocument and its catch all
                    // call this method without closing twice.
                    wrdCurrentDoc = null;
                }
            }
            catch (System.Exception ex)
            {
                throw new WRDException(CompEngineUtil.CEngineFatalExpType.FailedToCloseInput, ex);
            }
        }

        /// <summary>
        /// Replaces the output with a copy of the current input path and marks the result as the
        /// original. It relies on OldFileLength, which SaveDocument sets before either place that
        /// calls this method.
        /// </summary>
        private void ResetInput(ref WRDCompLibraryResultArgs resArgs)
        {
            //Dont Update Date:
            if (System.IO.File.Exists(strOutputFileName))
            {
                System.IO.File.Delete(strOutputFileName);
            }
            // File.Copy is called without overwrite, which is why any existing output is deleted
            // first.
            System.IO.File.Copy(strInputFileName, strOutputFileName);

            resArgs.IsOriginal = true;
            // For example, an input of 500000 bytes gives a result of 500000 bytes with a
            // reduction of 0.
            resArgs.NewFileLength = resArgs.OldFileLength;  //same size
            resArgs.Reduction = 0;
            resArgs.OutputFileName = strOutputFileName;
        }



        /// <summary>
        /// Gathers the main body's floating and inline shapes, reports their total, and hands them
        /// to the HTML scan for the main document.
        /// </summary>
        private void HandleDocument(string strHTMLIndexPath)
        {
            //Get Collection who's index is set have all the shapes for this doc.  If the index is set null, dont process Normal Shapes (not the case ) or Inline Shapes
            object objAllShapes = null;						//AllShapes Container
            Word.InlineShapes aryInlineShapes = null;  //All Inline Shapes Container - if we can get create an indexable dudd.

            // Use a range to find the Inline Shapes, because we can:
            object objStart = wrdCurrentDoc.Characters.First.Start;
            object objEnd = wrdCurrentDoc.Characters.Last.End;

            Word.Range wrdRange = wrdCurrentDoc.Range(ref objStart, ref objEnd);
            int numberOfShapes = 0;

            // objAllShapes stays null when there are no floating shapes, and aryInlineShapes stays
            // null when there are no inline shapes. With 3 floating and 2 inline shapes, 5 is
            // reported.
            if (wrdCurrentDoc.Shapes.Count > 0)
            {
                objAllShapes = wrdCurrentDoc.Shapes;
                numberOfShapes += wrdCurrentDoc.Shapes.Count;
            }

            if (wrdRange.InlineShapes.Count > 0)
            {
                aryInlineShapes = wrdRange.InlineShapes;
            }

            if (aryInlineShapes != null)
            {
                numberOfShapes += aryInlineShapes.Count;
            }

            ShapeNumberTotal(numberOfShapes);

            // The full Shapes collection is passed every time, even when objAllShapes is null.
            HandleAllShapes(strHTMLIndexPath,
                            objAllShapes,
                            wrdCurrentDoc.Shapes,
                            aryInlineShapes,
                            Word.WdSeekView.wdSeekMainDocument);
        }

        /// <summary>
        /// Handles only the first section's headers and footers, in a fixed order: first page, then
        /// primary, then even pages. It does nothing when header.htm is missing from the HTML files
        /// folder.
        /// </summary>
        private void HandleHeaderFooter()
        {
            // Written by Word's HTML save into MainDoc_files.
            string strHFPath = CompressionConfig.TempFolder + @"\MainDoc_files\header.htm";
            bool checkfile = JaltaTia.CommonLibrary.CommonUtil.HTMLFileExists(strHFPath);
            if (checkfile == false) { return; }
            
            // Only section 1 is examined; other sections' headers and footers are not touched
            // here.
            Word.Section myMainSection = wrdCurrentDoc.Sections[1];

            Word.HeadersFooters myHeader = myMainSection.Headers;
            // IndexOf matches these markers exactly, so they must match the text that ReadHTMLFile
            // returns, quotes and spacing included.
            string strFirstHeaderStartIdent = "<div style='mso-element:header' id=fh1>";
            string strPrimaryHeaderStartIdent = "<div style='mso-element:header' id=h1>";
            string strEvenHeaderStartIdent = "<div style='mso-element:header' id=eh1>";

            Word.HeadersFooters myFooter = myMainSection.Footers;
            string strFirstFooterStartIdent = "<div style='mso-element:footer' id=ff1>";
            string strPrimaryFooterStartIdent = "<div style='mso-element:footer' id=f1>";
            string strEvenFooterStartIdent = "<div style='mso-element:footer' id=ef1>";

            //NOTE : SETTING INDEXES FOR HEADER/FOOTERS IS MAGIC HERE, AS THE ORDER HTML GENERATION HAS TO BE IN THESE FOLLOW PATTERNS.

            CompressionConfig.wrdActiveDocument.ActiveWindow.View.Type = Word.WdViewType.wdPrintView;
            bool blFirstHeaderShow = false;
            bool blPrimaryHeaderShow = false;

            //FI Header : eg :  <div style="mso-element:header" id=fh1> + document header 3
            // A pair is handled when its header or its footer holds shapes.
            try
            {
                // An error while checking the first-page pair is swallowed and leaves that pair
                // unhandled. The same check for the primary pair is not guarded.
                if (HeaderExists(myHeader,
                                Word.WdHeaderFooterIndex.wdHeaderFooterFirstPage) ||
                    HeaderExists(myFooter,
                                Word.WdHeaderFooterIndex.wdHeaderFooterFirstPage))
                {
                    blFirstHeaderShow = true;
                }
            }
            catch { }

            // The first-page pair and the primary pair are each handled when they hold shapes.
            if (blFirstHeaderShow)
            {
                //work on first page header
                Word.HeaderFooter wrdFirstHeader = myHeader[Word.WdHeaderFooterIndex.wdHeaderFooterFirstPage];
                // Selecting the range and then setting print view places the window in this header
                // before its shapes are processed.
                wrdFirstHeader.Range.Select();
                CompressionConfig.wrdActiveDocument.ActiveWindow.View.Type = Word.WdViewType.wdPrintView;
                HandleHeaderFooter(wrdFirstHeader,
                                    strHFPath,
                                    "First Page Header",
                                    strFirstHeaderStartIdent,
                                    WdSeekView.wdSeekFirstPageHeader);

                //work on first page footer
                Word.HeaderFooter wrdFirstFooter = myFooter[Word.WdHeaderFooterIndex.wdHeaderFooterFirstPage];
                wrdFirstFooter.Range.Select();
                CompressionConfig.wrdActiveDocument.ActiveWindow.View.Type = Word.WdViewType.wdPrintView;
                HandleHeaderFooter(wrdFirstFooter,
                                    strHFPath,
                                    "First Page Footer",
                                    strFirstFooterStartIdent,
                                    WdSeekView.wdSeekFirstPageFooter);

                // The window moves on to the next header or footer. A failure here is ignored.
                try
                {
                    CompressionConfig.wrdActiveDocument.ActiveWindow.View.NextHeaderFooter();
                }
                catch { }
            }

            // Not wrapped in a try, so an error here reaches CompressDocument's catch.
            if (HeaderExists(myHeader,
                                Word.WdHeaderFooterIndex.wdHeaderFooterPrimary) ||
                HeaderExists(myFooter,
                                Word.WdHeaderFooterIndex.wdHeaderFooterPrimary))
            {
                blPrimaryHeaderShow = true;
            }



            //P Header
            if (blPrimaryHeaderShow)
            {
                Word.HeaderFooter wrdPrimaryHeader = myHeader[Word.WdHeaderFooterIndex.wdHeaderFooterPrimary];
                wrdPrimaryHeader.Range.Select();
                CompressionConfig.wrdActiveDocument.ActiveWindow.View.Type = Word.WdViewType.wdPrintView;
                HandleHeaderFooter(wrdPrimaryHeader,
                                    strHFPath,
                                    "Primary Header",
                                    strPrimaryHeaderStartIdent,
                                    WdSeekView.wdSeekPrimaryHeader);

                //work on primary footer
                Word.HeaderFooter wrdPrimaryFooter = myFooter[Word.WdHeaderFooterIndex.wdHeaderFooterPrimary];
                wrdPrimaryFooter.Range.Select();
                CompressionConfig.wrdActiveDocument.ActiveWindow.View.Type = Word.WdViewType.wdPrintView;
                HandleHeaderFooter(wrdPrimaryFooter,
                                    strHFPath,
                                    "Primary Footer",
                                    strPrimaryFooterStartIdent,
                                    WdSeekView.wdSeekPrimaryFooter);

                // After the primary footer the window is moved once more. The even-pages pair is
                // handled only when that move succeeds and lands on an even-pages header or
                // footer. HeaderExists is not consulted for that pair.
                bool blNextHeaderFooterFound = true;
                try
                {
                    CompressionConfig.wrdActiveDocument.ActiveWindow.View.Type = Word.WdViewType.wdPrintView;
                    CompressionConfig.wrdActiveDocument.ActiveWindow.View.NextHeaderFooter();
                }
                catch { blNextHeaderFooterFound = false; }

                //EP Header : eg :  <div style="mso-element:alt-header" id=eh1> + document header 3
                if (blNextHeaderFooterFound &&
                    (CompressionConfig.wrdActiveDocument.ActiveWindow.View.SeekView == Word.WdSeekView.wdSeekEvenPagesHeader ||
                    CompressionConfig.wrdActiveDocument.ActiveWindow.View.SeekView == Word.WdSeekView.wdSeekEvenPagesFooter))
                {
                    //work on even page header
                    Word.HeaderFooter wrdEvenHeader = myHeader[Word.WdHeaderFooterIndex.wdHeaderFooterEvenPages];
                    wrdEvenHeader.Range.Select();
                    CompressionConfig.wrdActiveDocument.ActiveWindow.View.Type = Word.WdViewType.wdPrintView;
                    HandleHeaderFooter(wrdEvenHeader,
                                            strHFPath,
                                            "Even Page Header",
                                            strEvenHeaderStartIdent,
                                            WdSeekView.wdSeekEvenPagesHeader);

                    //work on even page footer
                    Word.HeaderFooter wrdEventFooter = myFooter[Word.WdHeaderFooterIndex.wdHeaderFooterEvenPages];
                    wrdEventFooter.Range.Select();
                    CompressionConfig.wrdActiveDocument.ActiveWindow.View.Type = Word.WdViewType.wdPrintView;
                    HandleHeaderFooter(wrdEventFooter,
                                            strHFPath,
                                            "Even Page Footer",
                                            strEvenFooterStartIdent,
                                            WdSeekView.wdSeekEvenPagesFooter);
                }

            }

            // A collection is forced, then the view goes to Normal and back to Print, which leaves
            // the window in print view.
            System.GC.Collect();
            CompressionConfig.wrdActiveDocument.ActiveWindow.View.Type = Word.WdViewType.wdNormalView;
            CompressionConfig.wrdActiveDocument.ActiveWindow.View.Type = Word.WdViewType.wdPrintView;
        }

        /// <summary>
        /// Determines whether the header/footer exists and holds any shapes. 
        /// </summary>
        private bool HeaderExists(Word.HeadersFooters wrdHeaders, Word.WdHeaderFooterIndex wdHeaderIndex)
        {
            // An invalid index or a COM failure here is not caught in this method.
            Word.HeaderFooter wrdHeader = wrdHeaders[wdHeaderIndex];

            //Does it exits
            if (!wrdHeader.Exists)
            {
                return false;
            }

            //Has shapes in it
            if (wrdHeader.Shapes.Count > 0)
            {
                return true;
            }

            //Inline shapesd
            if (wrdHeader.Range.InlineShapes.Count > 0)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Cuts this header's or footer's part out of header.htm and writes it to
        /// "&lt;name&gt;.html" in MainDoc_files, for example "Primary Header.html". That path is
        /// then scanned together with the range's shapes. Nothing happens when the marker is
        /// missing, and shape failures are passed on as recoverable.
        /// </summary>
        private void HandleHeaderFooter(Word.HeaderFooter wrdHeaderFooter, string strHTMLIndexPath, string strHeaderFooterName, string strHFSectionStartIdent, Word.WdSeekView wdSeekView)
        {
            CommonUtil.WriteCompressionMsg("\r\n\r\n" + strHeaderFooterName);

            // The whole file is read again on each call; there is no caching between the six
            // possible calls.
            string strFullHTML = CommonUtil.ReadHTMLFile(strHTMLIndexPath);
            int intStartHFIndex = strFullHTML.IndexOf(strHFSectionStartIdent);

            if (intStartHFIndex != -1)
            {
                // The piece starts just after the marker, so the opening div tag itself is left
                // out.
                intStartHFIndex += strHFSectionStartIdent.Length;
                int intEndHFIndex = FindHFEnd(strFullHTML, intStartHFIndex);

                string strHTMLForHeaderFooter = strFullHTML.Substring(intStartHFIndex, intEndHFIndex-intStartHFIndex);

                string strHeaderFooterHTMLPath = CompressionConfig.TempFolder + @"\MainDoc_files\" + strHeaderFooterName + ".html";
                // CreateText overwrites a file of the same name left by an earlier run.
                System.IO.StreamWriter sw = System.IO.File.CreateText(strHeaderFooterHTMLPath);
                sw.Write(strHTMLForHeaderFooter);
                sw.Close();

                Word.ShapeRange myShapesForHeaderFooter = null;

                Word.InlineShapes myInlineShapesForHeaderFooter = null; 
                Word.Range myRangeInHeaderFooter = wrdHeaderFooter.Range;

                // Both stay null when the range has no shapes, and then HandleAllShapes is not
                // called.
                if (myRangeInHeaderFooter.ShapeRange.Count > 0)
                {
                    myShapesForHeaderFooter = myRangeInHeaderFooter.ShapeRange;
                }
                if (myRangeInHeaderFooter.InlineShapes.Count > 0)
                {
                    myInlineShapesForHeaderFooter = myRangeInHeaderFooter.InlineShapes;
                }

                try
                {
                    // Set in shared config before the scan, so the shape functions know which
                    // header or footer they are working in.
                    CompressionConfig.objParentSection = wrdHeaderFooter;

                    if (myShapesForHeaderFooter != null || myInlineShapesForHeaderFooter != null)
                    {
                        HandleAllShapes(strHeaderFooterHTMLPath,
                                        myShapesForHeaderFooter,
                                        wrdHeaderFooter.Shapes,
                                        myInlineShapesForHeaderFooter,
                                        wdSeekView);
                    }
                }
                catch (System.Exception ex)
                {
                    // Recoverable type, so a failing header or footer leaves the decision on
                    // continuing to ThrowAndLogIfRequired.
                    WRDException WRDCompressEx = new WRDException(WRDRecoverableExpType.FailedCompressHeaderFooter, ex, "Header/Footer - " + strHeaderFooterName);
                    WRDCompressEx.ThrowAndLogIfRequired();
                };
            }
        }
        /// <summary>
        /// Returns where the next header or footer div begins at or after the start index. If there
        /// is none it returns the string length. For example, a next header at 500 and a next
        /// footer at 300 give 300.
        /// </summary>
        private int FindHFEnd(string strHeaderFooterHTML, int intStartHFIndex)
        {
            string strHeaderSectionStart = "<div style='mso-element:header'";
            string strFooterSectionStart = "<div style='mso-element:footer'";

            int htStart = strHeaderFooterHTML.IndexOf(strHeaderSectionStart, intStartHFIndex);
            int ftStart = strHeaderFooterHTML.IndexOf(strFooterSectionStart, intStartHFIndex);

            if (htStart == -1)
            {
                // Stands in for "not found" so the smaller-index comparison below can pick the
                // other marker.
                htStart = 99999999;
            }

            if (ftStart == -1)
            {
                ftStart = 99999999;
            }

            int intEndHFLoc = 0;
            if (htStart < ftStart)
            {
                intEndHFLoc = htStart;
            }
            else if (ftStart < htStart)
            {
                intEndHFLoc = ftStart;
            }
            else
            {
                // The markers differ in their text, so they can never share an index. This branch
                // therefore only runs when neither was found, and the piece then runs to the end
                // of the file.
                intEndHFLoc = strHeaderFooterHTML.Length;
            }
            return intEndHFLoc;
        }





        /// <summary>
        /// Only the main body gets the counting and progress delegates. For headers and footers
        /// they stay null, so those shapes are left out of the totals and counters reported to
        /// listeners.
        /// </summary>
        private void HandleAllShapes(string strHTMLIndexPath, 
                                    object aryShapes, 
                                    Word.Shapes shapeCollection, 
                                    Word.InlineShapes aryInlineShapes, 
                                    Word.WdSeekView vwCurrentLocation)
        {
            // NB : aryShapes is the same as the shape collection and only used if you want to test which W shapes have shapes.  It could also be passed in as null.

            ShapeIntEventDelegate ShapeIntEvBnd = null;
            ShapeEventDelegate ShapeEvBnd = null;

            // When Handling shape to and from HTML, we are dealing with the primary collections of shapes
            if (vwCurrentLocation == WdSeekView.wdSeekMainDocument)
            {
                //Only Main Document sets shape to HTML :
                ShapeIntEvBnd = new ShapeIntEventDelegate(this.ShapeNumberTotal);
                ShapeEvBnd = new ShapeEventDelegate(this.ShapeCompressed); 
            }

            WRDUtilFunctions.ScanHTMLAndCompressDocument(strHTMLIndexPath,
                                                        aryShapes,
                                                        shapeCollection,
                                                        aryInlineShapes,
                                                        wrdCurrentDoc,
                                                        ShapeIntEvBnd, 
                                                        ShapeEvBnd,
                                                        vwCurrentLocation);


        }


        
        /// <summary>
        /// Picks the save format, saves to the output path and fills in the result. It falls back
        /// to a copy of the input when Reduction is below -2.5, which the message treats as
        /// negative compression. Any failure is rethrown as FailedToSaveOutput.
        /// </summary>
        private void SaveDocument(ref WRDCompLibraryResultArgs resArgs)
        {
            try
            {
                object objOutput = strOutputFileName;
                object objFormat = WdSaveFormat.wdFormatDocument;

                // Before Word 2007 the output is always saved in .doc format.
                if (CompressionConfig.fltWRDVersionNumber >= WORD_2007_VERSION)//testing for post 12
                {
                    //If Input is docx, ensure output is DOCX:
                    if (System.IO.Path.GetExtension(CompressionConfig.InputDocument).ToLower() == ".docx")
                    {
                        if (System.IO.File.Exists(strOutputFileName))
                        {
                            System.IO.File.Delete(strOutputFileName);   //Ensure dont have previous DOCX file, as its only .docm that will generates warning/errors
                        }

                        if (blInCompatibilityMode == false)
                        {
                            // Convert is called by name on the document, and only when the
                            // document is not in compatibility mode.
                            CommonUtil.InvokeMethodOnObject(wrdCurrentDoc, "Convert");
                        }

                        //Set the formnat regardless of if we convert or not
                        objFormat = WdSaveFormat.wdFormatDocumentDefault;
                    }
                    else
                    {
                        //assume .doc format, save as doc, the file extension is not checked/enforced
                        objFormat = WdSaveFormat.wdFormatDocument;
                    }
                }

                wrdCurrentDoc.SaveAs(ref objOutput, ref objFormat, ref missingValue, ref missingValue,
                    ref missingValue, ref missingValue, ref missingValue, ref missingValue, ref missingValue,
                    ref missingValue, ref missingValue, ref missingValue, ref missingValue,
                    ref missingValue, ref missingValue, ref missingValue);

                // Sizes are filled in before the fallback check, so ResetInput can copy
                // OldFileLength into NewFileLength.
                resArgs.OldFileLength = lInitialSize;
                resArgs.NewFileLength = CommonUtil.GetFileSizeBytes(strOutputFileName);
                resArgs.Reduction = CommonUtil.GetCompressionRatio(lInitialSize, resArgs.NewFileLength);

                if (resArgs.Reduction < -2.5)
                {
                    CommonUtil.WriteCompressionMsg("\t Negative compression, so using original");
                    // The output is closed before ResetInput deletes it and copies the input over
                    // it.
                    CloseDocument(true);
                    ResetInput(ref resArgs);
                }
                else
                {
                    resArgs.IsOriginal = false;
                    resArgs.OutputFileName = strOutputFileName;
                }
            }
            catch (System.Exception ex)
            {
                throw new WRDException(CompEngineUtil.CEngineFatalExpType.FailedToSaveOutput, ex, strOutputFileName);
            }
        }
        #endregion

        #region ProxyCompressionFunctions
        /// <summary>
        /// Callers treat an empty string as "never compressed".
        /// </summary>
        private string GetCompDateTime(Word.Document docCurrentDoc)
        {
            string splProperty = "WordPacKIT_CompDate";

            return CommonUtil.GetCustomProperty(docCurrentDoc.CustomDocumentProperties, splProperty);
        }
        /// <summary>
        /// Stores the current time as an OLE Automation date in text form; for example, noon on day
        /// 40000 is stored as "40000.5". The same time is kept in dtCompDateTime for the output
        /// file's write time.
        /// </summary>
        private void SetCompDateTime(Word.Document docCurrentDoc)
        {
            DateTime todaysDate = dtCompDateTime = DateTime.Now;

            string strSplDate = "WordPacKIT_CompDate";

            // An existing property is updated and a missing one is added, so there is never more
            // than one entry under this name.
            if (CommonUtil.GetCustomProperty(docCurrentDoc.CustomDocumentProperties, strSplDate) != "")
            {
                CommonUtil.SetCustomProperty(docCurrentDoc.CustomDocumentProperties, strSplDate, todaysDate.ToOADate().ToString());
            }
            else
            {
                CommonUtil.AddCustomProperty(docCurrentDoc.CustomDocumentProperties, Microsoft.Office.Core.MsoDocProperties.msoPropertyTypeString, strSplDate, todaysDate.ToOADate().ToString());
            }
        }

        /// <summary>
        /// Holds "level:version" text written by SetCompLevel.
        /// </summary>
        private string GetCompLevel(Word.Document docCurrentDoc)
        {
            string splProperty = "WordPacKIT_CompLevel";

            return CommonUtil.GetCustomProperty(docCurrentDoc.CustomDocumentProperties, splProperty);
        }

        /// <summary>
        /// Same update-or-add pattern as SetCompDateTime, with the value "level:version".
        /// </summary>
        private void SetCompLevel(Word.Document docCurrentDoc, int cLevel, String strVersion)
        {
            string strLevel = "WordPacKIT_CompLevel";

            string strValue = cLevel.ToString() + ":" + strVersion;

            if (CommonUtil.GetCustomProperty(docCurrentDoc.CustomDocumentProperties, strLevel) != "")
            {
                CommonUtil.SetCustomProperty(docCurrentDoc.CustomDocumentProperties, strLevel, strValue);
            }
            else
            {
                CommonUtil.AddCustomProperty(docCurrentDoc.CustomDocumentProperties, Microsoft.Office.Core.MsoDocProperties.msoPropertyTypeString, strLevel, strValue);
            }
        }
        #endregion


        /// <summary>
        /// Creates hidden blank staging documents and keeps them in shared config for the shape
        /// functions. The second one, for grouped shapes, is only made on Word 2007 and later.
        /// </summary>
        private void CreateTempDocs()
        {
            object objNew = missingValue;
            object objVisible = false;
            object objNewType = Word.WdNewDocumentType.wdNewBlankDocument;
            object asTemplate = false;

            CompressionConfig.wrdTempDocument = wrdApp.Documents.Add(ref objNew, ref objVisible, ref objNewType, ref asTemplate);
            if (CompressionConfig.fltWRDVersionNumber >= WORD_2007_VERSION)
            {
                CompressionConfig.wrdTempDocumentGroupedShapes = wrdApp.Documents.Add(ref objNew, ref objVisible, ref objNewType, ref asTemplate);
            }
        }

        /// <summary>
        /// Closes the staging documents without saving and clears them. A second call finds them
        /// null and does nothing, which lets CompressDocument's catch call it again.
        /// </summary>
        private void CloseTempDocs()
        {
            object objOption = Word.WdSaveOptions.wdDoNotSaveChanges;
            object objMissing = null;

            if (CompressionConfig.wrdTempDocument != null)
            {
                CompressionConfig.wrdTempDocument.Close(ref objOption,ref objMissing,ref objMissing);
                CompressionConfig.wrdTempDocument = null;
            }

            if (CompressionConfig.fltWRDVersionNumber >= WORD_2007_VERSION && CompressionConfig.wrdTempDocumentGroupedShapes != null)
            {
                CompressionConfig.wrdTempDocumentGroupedShapes.Close(ref objOption,ref objMissing,ref objMissing);
                CompressionConfig.wrdTempDocumentGroupedShapes = null;
            }


            System.GC.Collect();
        }

        /// <summary>
        /// Decides whether to compress, using the stored compression date and the "level:version"
        /// property. It compresses when there is no date, when the file was written after that
        /// date, when the stored library version is lower than the current one, or when the
        /// stored level is higher than the requested one. Otherwise it skips the document as
        /// already done at this level or better.
        /// </summary>
        private bool ContinueCompression(Word.Document docCurrentDoc, int requestedLevel, string strCurrentAppVersion)
        {
            string strCompDate = GetCompDateTime(docCurrentDoc);
            double dtCompDate = -1;

            if (strCompDate != "")
            {
                string strCompLevel = GetCompLevel(docCurrentDoc);

                string[] aryCompLevel1 = strCompLevel.Split(':');
                int itmpLevel = int.Parse(aryCompLevel1[0]);

                string[] aryCompLevel2 = strCompLevel.Split(':');
                string strLibVersion = aryCompLevel2[1];

                CommonUtil.WriteCompressionMsg("\r\nPreviously compressed @ " + itmpLevel);

                // Parsed in the current culture, the same culture ToString used when
                // SetCompDateTime stored it.
                dtCompDate = double.Parse(strCompDate);
                // Last write time is compared as an OLE date in the same text form SetCompDateTime
                // stores, so both sides are fractional days rounded alike, and an output whose
                // write time was set to its stored date compares equal.
                double dtModifedDate = double.Parse(System.IO.File.GetLastWriteTime(strInputFileName).ToOADate().ToString());

                if (dtModifedDate > dtCompDate)//modfified after last compression
                {
                    CommonUtil.WriteCompressionMsg("\r\nModfied since last compression.  Recompressing @ " + requestedLevel);

                    return true;
                }
                else if (new Version(strLibVersion).CompareTo(new Version(strCurrentAppVersion)) < 0)  //versions greater than
                {
                    CommonUtil.WriteCompressionMsg("\r\nNew version of WrdCompLib installed.  Peforming recompression");

                    return true;
                }
                else if (itmpLevel > requestedLevel)
                {
                    CommonUtil.WriteCompressionMsg("\r\nCompressing @ " + requestedLevel);

                    return true;
                }
            }
            else
            {
                //No %prev comps%
                return true;
            }

            return false;
        }


        /// <summary>
        /// Copies quality, trial flag and level from the caller's config into shared static config.
        /// </summary>
        private void SetCompConfig(CompConfig myConfig)
        {
            CompressionConfig.CompressionQuality = myConfig.CompressionQuality;
            CompressionConfig.IsTrialVersion = myConfig.IsTrialVersion;
            CompressionConfig.CompressionLevel = myConfig.CompressionLevel;
        }

        /// <summary>
        /// The flag is cleared before the throw, so one request stops one run and does not fire
        /// again at the next check.
        /// </summary>
        private void KillIfRequired()
        {
            if (stopExecution == true)
            {
                stopExecution = false;
                throw new Exception("Stoping Execution");
            }
        }

        /// <summary>
        /// Replaces the file's ".ext" with "_files\"; if GetFileExt yields "html",
        /// "C:\T\MainDoc.html" becomes "C:\T\MainDoc_files\". Replace acts on every occurrence in
        /// the path.
        /// </summary>
        private string GetTempHTMLFolder(string strIndexHTMLPath)
        {
            string strFileExt = CommonUtil.GetFileExt(strIndexHTMLPath);
            return strIndexHTMLPath.Replace("." + strFileExt, "_files\\");
        }

        /// <summary>
        /// Only form-fields-only and comments-only protection count. Every other protection type
        /// passes this check.
        /// </summary>
        private bool IsProtectedDocument(Word.Document wrdDoc)
        {
            if (wrdDoc.ProtectionType == Word.WdProtectionType.wdAllowOnlyFormFields || 
                wrdDoc.ProtectionType == Word.WdProtectionType.wdAllowOnlyComments)
            {
                CommonUtil.WriteCompressionMsg("\r\nProtected Document");
                return true;
            }

            return false;
        }
        #endregion

        #region Functions to expose details

        // Event Functions
        // number of shapes counted
        public event myIntDel OnShapeCounted;
        /// <summary>
        /// Raised for the first count in CompressDocument and again by HandleDocument; nothing is
        /// raised when there is no subscriber.
        /// </summary>
        private void ShapeNumberTotal(int numberOfShapes) {
            if (this.OnShapeCounted != null){this.OnShapeCounted(numberOfShapes);}
        }

        public event myIntDel OnShapeCompressed;
        /// <summary>
        /// Counts a compressed shape and reports the running total.
        /// </summary>
        public void ShapeCompressed() {
            // The counter goes up even with no subscriber, so a listener that joins late still
            // sees the running total.
            intCurrentCompShapeCount++;
            if(this.OnShapeCompressed != null){this.OnShapeCompressed(intCurrentCompShapeCount);}
        }
        /// <summary>
        /// Reports that all shapes are compressed.
        /// </summary>
        public void AllShapesCompressed() {
            // -1 is the signal that everything is already compressed, rather than a count.
            if(this.OnShapeCompressed != null){ this.OnShapeCompressed(-1);}
        }

        #endregion
    }
}
