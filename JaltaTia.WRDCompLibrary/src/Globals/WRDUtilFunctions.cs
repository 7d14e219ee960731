/*
 * Opens a local copy of a Word document through Office interop, tags its pictures with IDs in
 * their alternative text, saves documents as HTML, and replaces shapes with compressed images
 * matched against that HTML. ScanHTMLAndCompressDocument drives a pass: it lists floating and
 * inline shapes, reports a total through a delegate, then handles floating shapes, inline shapes
 * and the page background in that order, with each replacement going through ParseShape. Grouped
 * shapes and text frames are copied into temporary documents held in CompressionConfig, whose
 * wrdActiveDocument field is swapped while a copy is worked on. The static blStopExecution flag is
 * polled between shapes to abort a pass.
 */
using System;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.ComponentModel;
using System.Collections;
using System.Diagnostics;
using System.Collections.Specialized;

using Microsoft.Office.Core;
using Word = Microsoft.Office.Interop.Word;
using CompEngineUtil = JaltaTia.CommonLibrary.CompEngineUtil;

using JaltaTia.CommonLibrary;
using JaltaTia.CommonLibrary.Compression;
using JaltaTia.CommonLibrary.LocalMachine;
using JaltaTia.WRDCompLibrary.Compression;

namespace JaltaTia.WRDCompLibrary.Globals
{
    /// <summary>
    /// All members are static, so fields such as blStopExecution are shared by every caller in the
    /// process.
    /// </summary>
    internal class WRDUtilFunctions
    {
        private static bool done;
        private static Word.ShapeRange myShapes;
        /// <summary>
        /// Stop request read by KillIfRequired at the checkpoints of a compression pass: once
        /// before any shape is handled, then before each floating or inline shape. It is internal
        /// and static, so other code in the assembly can set it. KillIfRequired clears it again
        /// before throwing, so one request aborts one pass.
        /// </summary>
        internal static bool blStopExecution;

        #region Public Document Function

        /// <summary>
        /// Copies strInputFileName into strTempDir, opens the copy and returns it. On success the
        /// ref argument is changed to the copy's path, so the caller goes on working with the copy.
        /// Each failing stage throws a WRDException with its own fatal type: a missing file, the
        /// attribute change on the source, the copy, the open, or an opened document that Word
        /// reports as read-only.
        /// </summary>
        internal static Word.Document CopyLocalAndOpenDocument(Word.Application wrdApp, string strTempDir, ref string strInputFileName)
        {
            Word.Document wrdDoc = null;

            if (!File.Exists(strInputFileName))
            {
                throw new WRDException(CompEngineUtil.CEngineFatalExpType.InputFileDoesntExists);
            }

            try
            {
                CommonUtil.WriteCompressionMsg("\tMakeReadOnly");
                CommonUtil.MakeNotReadOnly(strInputFileName);
            }
            catch (Exception expEx)
            {
                throw new WRDException(CompEngineUtil.CEngineFatalExpType.FailedToMakeReadOnly, expEx);
            }

            string strCopiedPath = "";
            try
            {
                CommonUtil.WriteCompressionMsg("\tDoCopy");
                // The copy path joins strTempDir and the file name with a backslash, so strTempDir
                // is expected without a trailing separator. File.Copy overwrites any file of that
                // name already there.
                strCopiedPath = strTempDir + @"\" + CommonUtil.GetFileNameFromPath(strInputFileName);
                File.Copy(strInputFileName, strCopiedPath, true);
                // The ref argument is switched only once the copy exists, but before the attribute
                // change below. If that change throws, the caller already holds the copy's path.
                strInputFileName = strCopiedPath;
                CommonUtil.WriteCompressionMsg("\tMakeReadOnly");
                CommonUtil.MakeNotReadOnly(strInputFileName);
            }
            catch (Exception expEx)
            {
                // strCopiedPath is still empty here if building the path threw, and holds the
                // target path if the copy itself failed.
                throw new WRDException(CompEngineUtil.CEngineFatalExpType.FailedToInputCopyLocal, expEx, strCopiedPath);
            }

            wrdDoc = OpenDocument(wrdApp, strInputFileName);
            // Word can open a file read-only even though OpenDocument asks for write access, for
            // example when the file is in use. That case is fatal here although the open
            // succeeded.
            if (wrdDoc.ReadOnly)
            {
                throw new WRDException(CompEngineUtil.CEngineFatalExpType.InputFileReadOnly);
            }

            return wrdDoc;
        }


        /// <summary>
        /// Opens strInputFileName hidden and returns the Document. A MsgBoxKiller watches for the
        /// dialog kinds registered below only while Documents.Open runs: it is started just before
        /// the call and aborted in finally. Any failure, including hiding the window, becomes a
        /// fatal FailedToOpenInput WRDException.
        /// </summary>
        public static Word.Document OpenDocument(Word.Application wrdApp, string strInputFileName)
        {
            Word.Document wrdDoc = null;

            MsgBoxKiller msgKiller = new MsgBoxKiller(5000);

            try
            {
                MsgBoxDetails msgConvert = new MsgBoxDetails(MsgBoxType.WRDConvertFile);
                msgKiller.AddMsgBox(msgConvert);

                MsgBoxDetails msgNotSupported = new MsgBoxDetails(MsgBoxType.DocNotSupported);
                msgKiller.AddMsgBox(msgNotSupported);

                // The two extra dialog kinds are registered only when the configured version
                // equals the Word 2007 number exactly. Any other version, earlier or later,
                // watches for the first two only.
                if (CompressionConfig.fltWRDVersionNumber == WRDCompInterface.WORD_2007_VERSION)
                {
                    MsgBoxDetails msgEUAuth = new MsgBoxDetails(MsgBoxType.EUAuth);
                    msgKiller.AddMsgBox(msgEUAuth);

                    MsgBoxDetails fileInUseSaveCopy = new MsgBoxDetails(MsgBoxType.CopyOrReadOnly);
                    msgKiller.AddMsgBox(fileInUseSaveCopy);
                }

                msgKiller.Start();

                // Word's interop Open takes every argument as ref object, so the path and flag are
                // boxed into locals. Type.Missing leaves a parameter at Word's default.
                object strFilePath = strInputFileName;
                // Passed as Open's third argument, ReadOnly. The second slot, ConfirmConversions,
                // stays missing.
                object isReadOnly = false;
                object missing = System.Type.Missing;

                CommonUtil.WriteCompressionMsg("\tOpening");

                wrdDoc = wrdApp.Documents.Open(
                                ref strFilePath,
                                ref missing,
                                ref isReadOnly,
                                ref missing, ref missing, ref missing, ref missing,
                                ref missing, ref missing, ref missing, ref missing,
                                ref missing, ref missing, ref missing, ref missing);

                // Hiding the window is inside the try, so a failure here is also reported as a
                // failed open.
                wrdDoc.ActiveWindow.Visible = false;
            }
            catch (Exception expEx)
            {
                throw new WRDException(CompEngineUtil.CEngineFatalExpType.FailedToOpenInput, expEx);
            }
            finally
            {
                //The message may not need to pop up so kill it if its there.
                msgKiller.Abort();
                msgKiller = null;
                // After the killer is dropped, a forced collection followed by waiting for
                // finalizers makes objects released in this call, including COM wrappers, finalize
                // before the document is returned.
                System.GC.Collect();
                System.GC.WaitForPendingFinalizers();
            }

            return wrdDoc;
        }

        /// <summary>
        /// Saves wrdCurrentDoc as Word HTML at strHTMLPath. Word writes the page's images into a
        /// companion folder, such as the _files folder that CompressTextFrames2007 searches. After
        /// the save, Word treats the document as that HTML file. Any failure becomes a fatal
        /// FailedToSaveHTML WRDException carrying the path.
        /// </summary>
        internal static void SaveAsHTML(Word.Document wrdCurrentDoc, string strHTMLPath)
        {
            try
            {
                object docName = strHTMLPath;               //object FileName
                object fileFormat = Word.WdSaveFormat.wdFormatHTML;            //object FileFormat
                object lockComments = false;                //object LockComments
                object missing = System.Type.Missing;       //object missing

                wrdCurrentDoc.SaveAs(ref docName, ref fileFormat, ref missing, ref missing,
                               ref missing, ref missing, ref missing, ref missing, ref lockComments, ref missing,
                               ref missing, ref lockComments, ref missing, ref missing, ref missing, ref missing);
            }
            catch (Exception expEx)
            {
                throw new WRDException(CompEngineUtil.CEngineFatalExpType.FailedToSaveHTML, expEx, strHTMLPath);
            }
        }

        /// <summary>
        /// Tags every picture in the main text, then in the first section's headers and footers,
        /// with an ID in its alternative text. Floating pictures get "s" plus Word's shape ID.
        /// Inline shapes get "i" plus a running counter that starts at 1 and advances for every
        /// inline shape, picture or not. Example: body inline shapes picture, chart, picture are
        /// tagged i1 and i3, and header numbering resumes at 4.
        /// </summary>
        public static void AddDocumentIDs(Word.Document wrdDoc)
        {
            int intInlineIDCounter = 1;

            // The range runs from the first character's start to the last character's end, which
            // covers the main text story. Header and footer shapes are reached separately below.
            object oStart = wrdDoc.Characters.First.Start;
            object oEnd = wrdDoc.Characters.Last.End;
            Word.ShapeRange myShapes = null;
            Word.InlineShapes myInlineShapes = null;
            Word.Range wrdRange = wrdDoc.Range(ref oStart, ref oEnd);

            // A collection stays null when it is empty. AddShapeIDsToAltTexts skips null
            // arguments, so an empty range tags nothing.
            if (wrdRange.ShapeRange.Count > 0)
            {
                myShapes = wrdRange.ShapeRange;
            }

            if (wrdRange.InlineShapes.Count > 0)
            {
                myInlineShapes = wrdRange.InlineShapes;
            }

            AddShapeIDsToAltTexts(myShapes, myInlineShapes, ref intInlineIDCounter);

            // The counter is passed by value after the body has advanced it. Header and footer
            // numbering continues from the body's last value, but the final count is not returned.
            AddHeaderFooterIDs(wrdDoc, intInlineIDCounter);

        }

        /// <summary>
        /// Only section 1 is visited: each HeaderFooter its Headers collection yields, then each of
        /// its Footers. They share one counter by ref, so footer IDs follow header IDs.
        /// </summary>
        private static void AddHeaderFooterIDs(Word.Document wrdDoc, int intInlineIDCounter)
        {
            Word.Section mySection = wrdDoc.Sections.Item(1);

            Word.HeadersFooters myHeaders = mySection.Headers;
            foreach (Word.HeaderFooter myHeader in myHeaders)
            {
                AddHeaderFooterID(myHeader, ref intInlineIDCounter);
            }

            Word.HeadersFooters myFooters = mySection.Footers;
            foreach (Word.HeaderFooter myFooter in myFooters)
            {
                AddHeaderFooterID(myFooter, ref intInlineIDCounter);
            }
        }

        private static void AddHeaderFooterID(Word.HeaderFooter myHeaderFooter, ref int intInlineIDCounter)
        {
            // Works on the header or footer story's range, with the same null-when-empty handling
            // as AddDocumentIDs.
            Word.Range myRange = myHeaderFooter.Range;
            Word.ShapeRange aryShapes = null;
            Word.InlineShapes aryInlineShapes = null;

            if (myRange.ShapeRange.Count > 0)
            {
                aryShapes = myRange.ShapeRange;
            }

            if (myRange.InlineShapes.Count > 0)
            {
                aryInlineShapes = myRange.InlineShapes;
            }

            AddShapeIDsToAltTexts(aryShapes, aryInlineShapes, ref intInlineIDCounter);
        }

        /// <summary>
        /// Writes IDs through CommonUtil.AddCustomIdentiferToString, which receives the current
        /// alternative text and the new ID and returns the text that is stored. A floating
        /// picture's ID comes from its own Word shape ID, so it does not depend on position. An
        /// inline picture's ID comes from its position in the shared counter.
        /// </summary>
        private static void AddShapeIDsToAltTexts(Word.ShapeRange aryShapes, Word.InlineShapes aryInlineShapes, ref int intInlineIDCounter)
        {
            // Floating Shapes
            if (aryShapes != null)
            {
                foreach (Word.Shape myShape in aryShapes)
                {
                    if (ShapeFunctions.IsPicture(myShape))
                    {
                        myShape.AlternativeText = CommonUtil.AddCustomIdentiferToString(myShape.AlternativeText, "s" + myShape.ID.ToString());
                    }
                }
            }

            // Inline Shapes
            if (aryInlineShapes != null)
            {
                foreach (Word.InlineShape myInlineShape in aryInlineShapes)
                {
                    if (ShapeFunctions.IsPicture(myInlineShape))
                    {
                        myInlineShape.AlternativeText = CommonUtil.AddCustomIdentiferToString(myInlineShape.AlternativeText, "i" + intInlineIDCounter.ToString());
                    }

                    // Incremented outside the picture test, so non-picture inline shapes also use
                    // up a number.
                    intInlineIDCounter++;
                }
            }
        }

        #endregion

        #region Compression Functions

        /// <summary>
        /// Runs one compression pass over a document view, reading the HTML page saved for it at
        /// strHTMLPagePath. aryOriginalShapes may be a ShapeRange or a Shapes collection.
        /// mtdShapeCountEvent first receives the total of countable shapes. mtdShapeCompEvent is
        /// then raised once per counted shape that was handled, so a progress display can run from
        /// zero to the total.
        /// </summary>
        internal static void ScanHTMLAndCompressDocument(string strHTMLPagePath, object aryOriginalShapes, Word.Shapes shapesCollection, Word.InlineShapes inlineShapesCollection,
                                Word.Document docCurrentDoc, ShapeIntEventDelegate mtdShapeCountEvent, ShapeEventDelegate mtdShapeCompEvent, Word.WdSeekView vwCurrentLocation)
        {
            string strHtmlFolderPath = CompressionConfig.OutputHTMLFolder;
            // The page text is read once and handed both to the parser and to the background
            // search.
            string strHTMLPage = CommonUtil.ReadHTMLFile(strHTMLPagePath);
            string strPageFolder = CommonUtil.GetFileOrFolderName(strHTMLPagePath);

            int intShapePictureCount = 0;
            int intInlinePictureCount = 0;
            // Counts are accumulated by ref. The floating count holds pictures, grouped shapes and
            // text frames with inner pictures; the inline count holds only pictures with a valid
            // OLE format. Example: two floating pictures, one group and three inline pictures give
            // 3 + 3 = 6.
            ArrayList aryShapesFromDoc = WRDUtilFunctions.BuildPicShapeArray(aryOriginalShapes, ref intShapePictureCount);
            StringCollection aryOriginalInlineAltTexts= new StringCollection();
            // This call overwrites each listed inline picture's alternative text with its index.
            // The original texts are put back only in the finally block of CompressInlineShapes.
            ArrayList aryInlineShapesFromDoc = WRDUtilFunctions.BuildPicInlineShapeArray(inlineShapesCollection, ref intInlinePictureCount);
            
            int intShapeCount = intShapePictureCount + intInlinePictureCount;

            bool blNeedsShape = false;

            // With no countable shapes, the total is reported as 1 and blNeedsShape makes the
            // EVENTS step raise one completion call, so a progress display still reaches its end.
            // blNeedsShape is only set when a count delegate is given.
            if (mtdShapeCountEvent != null)
            {
                if (intShapeCount == 0)
                {
                    intShapeCount++;
                    blNeedsShape = true;
                }
                mtdShapeCountEvent(intShapeCount);
            }

            KillIfRequired();

            bool blRemove = false;
            // Any view other than the main document, such as a header or footer, makes the parser
            // get true for its third argument.
            if (vwCurrentLocation != Word.WdSeekView.wdSeekMainDocument)
            {
                blRemove = true;
            }
            WRDHTMLParser myWRDParser = new WRDHTMLParser(strHTMLPage, strHtmlFolderPath, blRemove);
            // ShapeFunctions keeps the view in a static field. It applies to every ShapeFunctions
            // call made for the rest of this pass, and to later passes until it is set again.
            ShapeFunctions.vwCurrentLocation = vwCurrentLocation;

            // Process Shapes
            CommonUtil.WriteCompressionMsg("\r\n\r\nSHAPES");
            // Floating shapes are handled before inline shapes and the background. Each shape step
            // is skipped when its list is empty, while the background step always runs.
            if (aryShapesFromDoc.Count > 0)
            {
                CompressShapes(aryShapesFromDoc, shapesCollection, intShapePictureCount, myWRDParser, mtdShapeCompEvent);
            }

            // Process InlineShapes
            CommonUtil.WriteCompressionMsg("\r\n\r\nINLINESHAPES");
            if (aryInlineShapesFromDoc.Count > 0)
            {
                CompressInlineShapes(aryInlineShapesFromDoc, inlineShapesCollection, aryOriginalInlineAltTexts, myWRDParser, mtdShapeCompEvent);
            }

            // Process BackGround
            CommonUtil.WriteCompressionMsg("\r\n\r\nBACKGROUND");
            // Works from the HTML page text and the document's Background shape.
            AnalyseBackGroundAndCompress(strHTMLPage, docCurrentDoc.Background, strHtmlFolderPath, docCurrentDoc);

            CommonUtil.WriteCompressionMsg("\r\n\r\nEVENTS");
            if (blNeedsShape)
            {
                if (mtdShapeCompEvent != null)
                {
                    mtdShapeCompEvent();
                }
            }
        }

        /// <summary>
        /// Wraps every shape of a ShapeRange or Shapes collection in a ShapeObject holding its ID
        /// and reference, in collection order, whether or not it is counted. pictureCount grows by
        /// one for each picture, grouped shape or text frame with inner content. These are tested
        /// in that order, so a shape is counted once. Canvas and other shapes are listed but not
        /// counted. Example: picture, group, canvas and line give a list of 4 and add 2. A null
        /// argument returns an empty list.
        /// </summary>
        static ArrayList BuildPicShapeArray(object aryOShapes, ref int pictureCount)
        {
            ArrayList aryWordPicShapes = new ArrayList();
            if (aryOShapes != null)
            {
                if (aryOShapes is Word.ShapeRange)
                {
                    Word.ShapeRange aryShapes = (Word.ShapeRange)aryOShapes;

                    foreach (Word.Shape myShape in aryShapes)
                    {
                        if (ShapeFunctions.IsPicture(myShape))
                        {
                            pictureCount++;
                        }
                        else if (ShapeFunctions.IsGroupedShape(myShape))
                        {
                            pictureCount++;
                        }
                        else if (ShapeFunctions.IsTextFrameWithInternal(myShape))
                        {
                            pictureCount++;
                        }
                        else if (ShapeFunctions.IsCanvasShape(myShape))
                        {
                        }

                        ShapeObject myShapeObject= new ShapeObject();
                        myShapeObject.ID = myShape.ID;
                        myShapeObject.myShape = myShape;
                        aryWordPicShapes.Add(myShapeObject);
                    }
                }
                else
                {
                    // Anything that is not a ShapeRange is cast to Shapes, so any other non-null
                    // type throws InvalidCastException here.
                    Word.Shapes aryShapes = (Word.Shapes)aryOShapes;

                    foreach (Word.Shape myShape in aryShapes)
                    {
                        if (ShapeFunctions.IsPicture(myShape))
                        {
                            pictureCount++;
                        }
                        else if (ShapeFunctions.IsGroupedShape(myShape))
                        {
                            pictureCount++;
                        }
                        else if (ShapeFunctions.IsTextFrameWithInternal(myShape))
                        {
                            pictureCount++;
                        }
                        else if (ShapeFunctions.IsCanvasShape(myShape))
                        {
                        }

                        ShapeObject myShapeObject = new ShapeObject();
                        myShapeObject.ID = myShape.ID;
                        myShapeObject.myShape = myShape;
                        aryWordPicShapes.Add(myShapeObject);
                    }
                }
            }
            return aryWordPicShapes;
        }

        /// <summary>
        /// Lists inline shapes that are pictures with a valid OLE format. Each original alternative
        /// text is saved and then overwritten with a zero-based index, which is also stored as
        /// strShapeRangeStartID together with the collection. The index counts accepted pictures
        /// only: picture, chart, picture give "0" and "1". Each accepted shape adds one to
        /// pictureCount, and a null collection returns an empty list.
        /// </summary>
        static ArrayList BuildPicInlineShapeArray(Word.InlineShapes myShapes, ref int pictureCount)
        {
            ArrayList aryWordPicShapes = new ArrayList();

            if (myShapes != null)
            {
                int intInlineID = 0;
                foreach (Word.InlineShape myShape in myShapes)
                {
                    if (ShapeFunctions.IsPicture(myShape) && ShapeFunctions.IsValidOLEFormat(myShape))
                    {
                        pictureCount++;

                        InlineShapeObject myShapeObject = new InlineShapeObject();
                        myShapeObject.myShape = myShape;
                        myShapeObject.strOriginalAltText = myShape.AlternativeText;
                        myShapeObject.aryInlineShapeCol= myShapes;
                        // The chained assignment stores the assigned string itself, not a value
                        // read back from Word.
                        myShapeObject.strShapeRangeStartID = myShape.AlternativeText = intInlineID.ToString();
                        
                        aryWordPicShapes.Add(myShapeObject);
                        intInlineID++;
                    }
                }
            }

            return aryWordPicShapes;
        }

        #region Compress Shapes

        /// <summary>
        /// Handles each listed floating shape in list order, classifying it with the same tests and
        /// order as BuildPicShapeArray. Pictures are replaced through ParseShape when the parser
        /// found an image path for them. Grouped shapes and text frames go to their own handlers,
        /// and canvas and other shapes are left as they are. mtdShapeCompEvent is raised only for
        /// the three handled kinds, which matches the count reported earlier.
        /// </summary>
        static void CompressShapes(ArrayList aryShapes, Word.Shapes shapeCollection, int intShapePicCount, WRDHTMLParser myWRDParser, ShapeEventDelegate mtdShapeCompEvent)
        {
            string strOriginalAltText = "";

            for (int i = 0; i < aryShapes.Count; i++)
            {
                KillIfRequired();
                ShapeObject myShapeObject = (ShapeObject)aryShapes[i] ;
                Word.Shape myShape = ShapeFunctions.FindShapeFromCollection(myShapeObject, shapeCollection);
                bool IsValid = true;
                CommonUtil.WriteCompressionMsg("\r\n\r\n" + myShape.Name + " : " + myShape.ID);

                // Picture
                if (ShapeFunctions.IsPicture(myShape))
                {
                    // The alternative text is read before SetNormalShapePath and ParseShape run.
                    // It is put back on the shape ParseShape returns, which is the original shape
                    // when nothing was replaced.
                    strOriginalAltText = myShape.AlternativeText;
                    if (myWRDParser.SetNormalShapePath(myShape))
                    {
                        myShape = (Word.Shape)WRDUtilFunctions.ParseShape(myShape, shapeCollection);
                        ShapeFunctions.SetAlternativeText(myShape, strOriginalAltText);
                    }
                }
                // Grouped Shapes
                else if (ShapeFunctions.IsGroupedShape(myShape))
                {
                    myShape = CompressGroupedShape(myShape, shapeCollection, myWRDParser);
                }
                // TextFrameWithInternal
                else if (ShapeFunctions.IsTextFrameWithInternal(myShape))
                {
                    myShape = HandleTextFrames(myShape, myWRDParser);
                }
                // Canvas Shapes
                else if (ShapeFunctions.IsCanvasShape(myShape))
                {
                    IsValid = false;
                }
                else
                {
                    IsValid = false;
                }

                try
                {
                    CommonUtil.WriteCompressionMsg("\tBringin ToFront");
                    // Every shape, handled or not, is brought to the front in list order. After
                    // the loop the stacking follows the list, with the last shape on top. A shape
                    // that refuses the ZOrder call is skipped silently.
                    myShape.ZOrder(Microsoft.Office.Core.MsoZOrderCmd.msoBringToFront);
                }
                catch { }

                if (mtdShapeCompEvent != null)
                {
                    if (IsValid)
                    {
                        mtdShapeCompEvent();
                    }
                }
            }
        }

        /// <summary>
        /// Replaces inline pictures only when the parser's CheckInlineCount accepts the list;
        /// otherwise none is touched and only the finally block runs. Entry i is given index i for
        /// its image path, so list order must follow the order in which the parser counts images.
        /// One completion event is raised per picture handled.
        /// </summary>
        static void CompressInlineShapes(ArrayList aryInlineShapes, Word.InlineShapes inlineShapesCollection, StringCollection aryInlineOrigAltTexts, WRDHTMLParser myWRDParser, ShapeEventDelegate mtdShapeCompEvent)
        {
            try
            {
                if (myWRDParser.CheckInlineCount(aryInlineShapes))
                {
                    for (int i = 0; i < aryInlineShapes.Count; i++)
                    {
                        KillIfRequired();

                        InlineShapeObject myShapeObject = (InlineShapeObject)aryInlineShapes[i];
                        // The live inline shape is resolved from the InlineShapeObject, which
                        // holds the collection and the index text written into its alternative
                        // text.
                        Word.InlineShape myShape = ShapeFunctions.FindInlineShapeFromCollection(myShapeObject);

                        myWRDParser.SetInlineShapeImagePath(myShape, i);
                        CommonUtil.WriteCompressionMsg("\r\n\r\nInlineShape " + i + "  " + DateTime.Now.ToLongTimeString());
                        Word.InlineShape myNewInlineShape = (Word.InlineShape)WRDUtilFunctions.ParseShape(myShape, inlineShapesCollection);
                        // The original alternative text goes onto the returned shape, which is the
                        // old shape when nothing replaced it.
                        ShapeFunctions.SetAlternativeText(myNewInlineShape, myShapeObject.strOriginalAltText);

                        if (mtdShapeCompEvent != null)
                        {
                            mtdShapeCompEvent();
                        }
                    }
                }
            }
            finally
            {
                // The alt texts were overwritten with index numbers by BuildPicInlineShapeArray.
                // Each picture left as it was, because the counts did not match or the loop was
                // stopped, gets its own back; a replaced picture is deleted, and setting it is
                // skipped.
                foreach (InlineShapeObject myShapeObject in aryInlineShapes)
                {
                    ShapeFunctions.SetAlternativeText(myShapeObject.myShape, myShapeObject.strOriginalAltText);
                }
            }
        }

        #endregion

        #region Private Functions

        /// <summary>
        /// Maps a seek view to the current-page variant of its story. The primary, first-page and
        /// even-pages headers become wdSeekCurrentPageHeader, and the three matching footers become
        /// wdSeekCurrentPageFooter. Every other value, including the current-page views and
        /// footnote or endnote views, becomes wdSeekMainDocument. For example,
        /// wdSeekFirstPageFooter gives wdSeekCurrentPageFooter.
        /// </summary>
        static Word.WdSeekView SetView(Word.WdSeekView wdSeekView)
        {
            switch (wdSeekView)
            {
                case Word.WdSeekView.wdSeekPrimaryHeader:
                case Word.WdSeekView.wdSeekFirstPageHeader:
                case Word.WdSeekView.wdSeekEvenPagesHeader:
                    {
                        return Word.WdSeekView.wdSeekCurrentPageHeader;
                    }

                case Word.WdSeekView.wdSeekPrimaryFooter:
                case Word.WdSeekView.wdSeekFirstPageFooter:
                case Word.WdSeekView.wdSeekEvenPagesFooter:
                    {
                        return Word.WdSeekView.wdSeekCurrentPageFooter;
                    }

                default:
                    {
                        return Word.WdSeekView.wdSeekMainDocument;
                    }
            }
        }

        /// <summary>
        /// Replaces the inline pictures inside a text frame and returns the same frame reference.
        /// Pictures are indexed through their alternative text, and the frame is copied into
        /// CompressionConfig.wrdTempDocument through the clipboard. Each picture is then compressed
        /// either in place or, from Word 2007 on, from an HTML save of that copy. If any picture
        /// was replaced, the copy's formatting and wrap settings are moved back onto the frame
        /// before the copy is deleted. Failures become a recoverable exception.
        /// </summary>
        static Word.Shape HandleTextFrames(Word.Shape myShape, WRDHTMLParser myWRDParser)
        {
            TextFrameObject myTFObj = new TextFrameObject();
            myTFObj.aryInlineTextFrames = new ArrayList();
            myTFObj.myTextFrameParent = myShape;

            // Indexes start at 0 for each frame and count only pictures. The OLE format test comes
            // later, so an index can belong to a picture that is then skipped.
            int inlineID = 0;

            foreach (Word.InlineShape myInlineShape in myShape.TextFrame.ContainingRange.InlineShapes)
            {
                if (ShapeFunctions.IsPicture(myInlineShape))
                {
                    InlineShapeObject myInlineObject = new InlineShapeObject();
                    myInlineObject.myShape = myInlineShape;
                    myInlineObject.strOriginalAltText = myInlineShape.AlternativeText;
                    myInlineObject.aryInlineShapeCol = myShape.TextFrame.ContainingRange.InlineShapes;
                    myInlineObject.strShapeRangeStartID = myInlineShape.AlternativeText = inlineID.ToString();
                    myTFObj.aryInlineTextFrames.Add(myInlineObject);
                    inlineID++;
                }
            }
            if (myTFObj.aryInlineTextFrames.Count > 0)
            {
                Word.Shape myTextFrameParentTemp = null;
                try
                {
                    CommonUtil.WriteCompressionMsg("\t Performing Checks");
                    // ShapeCompressionContinueChecks may throw, which sends the whole frame to the
                    // catch block before anything is copied.
                    ShapeFunctions.ShapeCompressionContinueChecks(myShape, "Textframe " + myShape.Name);

                    bool IsTextFrameIntMod = false;
                    ClipboardWrapper myClipboardWrap = new ClipboardWrapper();
                    // The current clipboard contents are saved before the copy and restored right
                    // after the paste, so the user's clipboard survives the copy and paste.
                    myClipboardWrap.GetData();

                    // Despite its name this is true. It is passed as Select's Replace argument, so
                    // the frame replaces the current selection.
                    object missing = true;

                    // allow the shape to be copied and pasted
                    myTFObj.myTextFrameParent.Select(ref missing);
                    myTFObj.myTextFrameParent.Application.Selection.Copy();

                    CompressionConfig.wrdTempDocument.UndoClear();

                    // Copy it to a seperate Doc and handle ints.
                    CompressionConfig.wrdTempDocument.Content.Paste();
                    // Put clipboard back the way it was.
                    myClipboardWrap.SetData();

                    object index = 1;
                    myTextFrameParentTemp = CompressionConfig.wrdTempDocument.Content.ShapeRange.Item(ref index);
                    myTFObj.myTextFrameParent.TextFrame.ContainingRange.InsertAfter(" ");

                    foreach (InlineShapeObject myInlineTFObj in myTFObj.aryInlineTextFrames)
                    {
                        Word.InlineShape myInlineShape = ShapeFunctions.FindInlineShapeFromCollection(myInlineTFObj);

                        CommonUtil.WriteCompressionMsg("TextFrameInline : InlineShape " + myInlineTFObj.strShapeRangeStartID);

                        if (ShapeFunctions.IsPicture(myInlineShape) && ShapeFunctions.IsValidOLEFormat(myInlineShape))
                        {
                            // Word versions before 2007 replace the picture inside the frame's
                            // range directly. 2007 and later go through CompressTextFrames2007
                            // with the temp copy.
                            if (CompressionConfig.fltWRDVersionNumber < WRDCompInterface.WORD_2007_VERSION)
                            {
                                CompressTextFrame(myTFObj, myInlineShape, myWRDParser, myInlineTFObj.strOriginalAltText, ref IsTextFrameIntMod);
                            }
                            else
                            {

                                CompressTextFrames2007(CompressionConfig.wrdTempDocument, myTFObj.myTextFrameParent, myInlineShape, myInlineTFObj.strOriginalAltText, ref IsTextFrameIntMod);
                            }
                            CommonUtil.WriteCompressionMsg("\tCompressed");
                        }
                        else
                        {
                            CommonUtil.WriteCompressionMsg("\tNot Valid Picture");
                        }
                    }

                    // Copy the Textframes Attributes(the outer shape)
                    if (IsTextFrameIntMod)
                    {
                        CommonUtil.WriteCompressionMsg("\tTextFrame Internals Altered");
                        CompressionConfig.wrdTempDocument.Repaginate();

                        myTextFrameParentTemp.Select(ref missing);
                        // Wrap settings are taken from the temp copy, which still has the frame's
                        // original formatting, before PickUp copies its format for Apply below.
                        WrapFormatPropeties myTFISWrap = ShapeFunctions.GetWrapFormat(myTextFrameParentTemp.WrapFormat, myTextFrameParentTemp);
                        myTextFrameParentTemp.PickUp();

                        // INFO: Have to repaginate the document, else the format pick-up will freeze
                        CompressionConfig.wrdActiveDocument.Repaginate();

                        CompressionConfig.wrdActiveDocument.Select();
                        myTFObj.myTextFrameParent.Select(ref missing);
                        // Apply lays the picked-up formatting onto the original frame.
                        myTFObj.myTextFrameParent.Apply();

                        CompressionConfig.wrdActiveDocument.Repaginate();

                        myTFObj.myTextFrameParent.Select(ref missing);
                        try
                        {
                            // If setting the wrap through the object model throws, the same six
                            // values are set through Word's Format Drawing Object dialog and
                            // executed on the selected frame.
                            ShapeFunctions.SetWrapFormat(myTFObj.myTextFrameParent.WrapFormat, myTFISWrap);
                        }
                        catch
                        {
                            myTFObj.myTextFrameParent.Select(ref missing);
                            Word.Dialog myDialog = CompressionConfig.wrdActiveDocument.Application.Dialogs[Word.WdWordDialog.wdDialogFormatDrawingObject];

                            myDialog.Update();
                            ShapeFunctions.SetPropertyFromDialog(myDialog, "TopDistanceFromText", new object[] { myTFISWrap.DistanceTop });
                            ShapeFunctions.SetPropertyFromDialog(myDialog, "BottomDistanceFromText", new object[] { myTFISWrap.DistanceBottom });
                            ShapeFunctions.SetPropertyFromDialog(myDialog, "LeftDistanceFromText", new object[] { myTFISWrap.DistanceLeft });
                            ShapeFunctions.SetPropertyFromDialog(myDialog, "RightDistanceFromText", new object[] { myTFISWrap.DistanceRight });
                            ShapeFunctions.SetPropertyFromDialog(myDialog, "WrapSide", new object[] { myTFISWrap.Side });
                            ShapeFunctions.SetPropertyFromDialog(myDialog, "Wrap", new object[] { myTFISWrap.Type });
                            myDialog.Execute();
                        }
                    }

                    // The temp copy is removed on the success path as well; the catch block below
                    // does the same after a failure.
                    myTextFrameParentTemp.Delete();
                }
                catch (Exception expEx)
                {
                    CommonUtil.WriteCompressionMsg("\tFailed to compress Textframe, ID = " + myTFObj.myTextFrameParent.ID);
                    // A temp copy left by a failure after the paste is removed too, else the next
                    // text frame would read it as item 1.
                    try { myTextFrameParentTemp.Delete(); }
                    catch { }
                    // The frame is reported as a recoverable failure. The finally block below
                    // restores alternative texts whether or not this call throws.
                    WRDException myWRDException = new WRDException(WRDRecoverableExpType.FailedToCompressTextFrame, expEx, "Textframe, ID = " + myTFObj.myTextFrameParent.ID);
                    myWRDException.ThrowAndLogIfRequired();
                }
                finally
                {
                    // A picture that was not replaced, because it failed a check, had no image
                    // path or image file, or the frame failed, gets back the alt text that was
                    // overwritten with its index above; a replaced picture is deleted, and
                    // setting it is skipped.
                    foreach (InlineShapeObject myInlineTFObj in myTFObj.aryInlineTextFrames)
                    {
                        ShapeFunctions.SetAlternativeText(myInlineTFObj.myShape, myInlineTFObj.strOriginalAltText);
                    }
                }
            }

            return myShape;
        }

        /// <summary>
        /// Pre-2007 path: when the parser found an image path for the picture, it is replaced
        /// within the frame's own inline collection and given back its original alternative text.
        /// ParseShape returns the passed shape when it made no replacement, so a reference
        /// different from myInlineShape means a new shape exists and the flag is set. The flag is
        /// only ever set to true, so one replacement keeps it set for the whole frame.
        /// </summary>
        static void CompressTextFrame(TextFrameObject myTFObj, Word.InlineShape myInlineShape, WRDHTMLParser myWRDParser, string strOriginalAltText, ref bool blInlineReplaced)
        {
            if (myWRDParser.SetInlineTextFrameShapePath(myTFObj.myTextFrameParent, myInlineShape))
            {
                Word.InlineShape myInlineTFIShape = (Word.InlineShape)ParseShape(myInlineShape, myTFObj.myTextFrameParent.TextFrame.ContainingRange.InlineShapes);
                ShapeFunctions.SetAlternativeText(myInlineTFIShape, strOriginalAltText);

                if (myInlineTFIShape != myInlineShape)
                {
                    blInlineReplaced = true;
                }
            }
        }

        /// <summary>
        /// Saves the whole temp document as HTML and takes the single exported file whose name
        /// contains image001 as the picture's compressed source. Example: a frame with ID 5 writes
        /// TFI_5.html in TempFolder and is searched in TFI_5_files. With no match, or with several,
        /// nothing is replaced and the flag is left alone. A missing folder makes GetFiles throw,
        /// which reaches the catch of HandleTextFrames.
        /// </summary>
        static void CompressTextFrames2007(Word.Document wrdTempDoc, Word.Shape myTFIParent, Word.InlineShape myInlineShape, string strOriginalAltText, ref bool blInlineReplaced)
        {
            // Write out to HTML file from temp doc and repick it up from indavidual shape before replacing it inside the doc.
            CommonUtil.WriteCompressionMsg("\tSaving HTML");
            string strInlineShapeFile = CompressionConfig.TempFolder + string.Format(@"\TFI_{0}.html", myTFIParent.ID);
            WRDUtilFunctions.SaveAsHTML(wrdTempDoc, strInlineShapeFile);
            wrdTempDoc.UndoClear();

            string strImageFolder = CompressionConfig.TempFolder + string.Format(@"\TFI_{0}_files\", myTFIParent.ID);
            DirectoryInfo dirInfo = new DirectoryInfo(strImageFolder);
            FileInfo[] fiFiles = dirInfo.GetFiles("*image001*");
            if (fiFiles.Length == 1)
            {
                string strInlineImage = fiFiles[0].FullName; 
                // The image file's full path is written into the alternative text before
                // ParseShape. The original text is restored on the result right after.
                myInlineShape.AlternativeText = strInlineImage;
                Word.InlineShape myInlineTFIShape = (Word.InlineShape)ParseShape(myInlineShape, myTFIParent.TextFrame.ContainingRange.InlineShapes);
                ShapeFunctions.SetAlternativeText(myInlineTFIShape, strOriginalAltText);

                if (myInlineTFIShape != myInlineShape)
                {
                    blInlineReplaced = true;
                }
            }
        }

        /// <summary>
        /// Compresses the pictures in a grouped shape when the parser says the group can be
        /// compressed, and returns the group now in the document. From Word 2007 on, the group is
        /// copied into CompressionConfig.wrdTempDocumentGroupedShapes, worked on there, copied back
        /// and repositioned. Older versions work on the group in place. Any failure is logged as a
        /// recoverable FailedToCompressGroupShape, and the group reference as held at that point is
        /// returned.
        /// </summary>
        static Word.Shape CompressGroupedShape(Word.Shape myGroupedShape, Word.Shapes shapesCollection, WRDHTMLParser myWRDParser)
        {
            if (myWRDParser.IsGroupedShapeCompressable(myGroupedShape))
            {
                try
                {
                    //  For faster performance, we utilize a temporary document for grouping and ungrouping shapes.
                    //  Since cutting a grouped from should delete the grouped shape from the parent document anyway, there is no need to delete it manually.

                    CompressionConfig.wrdActiveDocument.Repaginate();
                    CompressionConfig.wrdActiveDocument.UndoClear();

                    object missing = true;

                    if (CompressionConfig.fltWRDVersionNumber >= WRDCompInterface.WORD_2007_VERSION) //Word 98 : 8.0, Word 2000 : 9.0, Word 2002 : 10.0, Word 2003 : 11.0, Word 2007 : 12.0, 
                    {
                        CommonUtil.WriteCompressionMsg("\tOpening Doc");

                        object missingRef = System.Reflection.Missing.Value;

                        CompressionConfig.wrdTempDocumentGroupedShapes.UndoClear();

                        CommonUtil.WriteCompressionMsg("\tGetPosition");

                        Word.Range myAnchor = myGroupedShape.Anchor;

                        // The group's position is captured before the original is deleted and is
                        // applied to the pasted result further down.
                        ShapePosInfo myShapePosInfo = ShapeFunctions.GetShapePosition(myGroupedShape);

                        CommonUtil.WriteCompressionMsg("\tCopy");
                        ClipboardWrapper myClipboardWrap = new ClipboardWrapper();
                        // The clipboard is saved and restored around the copy, as in
                        // HandleTextFrames.
                        myClipboardWrap.GetData();

                        // allow the shape to be copied and pasted
                        myGroupedShape.Select(ref missing);
                        myGroupedShape.Application.Selection.Copy();
                                                
                        CompressionConfig.wrdTempDocumentGroupedShapes.Content.Paste();
                        myClipboardWrap.SetData();
                        myClipboardWrap = null;

                        object index = 1;
                        Word.Shape myCopiedShape = CompressionConfig.wrdTempDocumentGroupedShapes.Content.ShapeRange.Item(ref index);
                        // The parser's matches for the group and for each of its items are moved
                        // to the pasted copy, so image paths found for the original are found for
                        // the copy.
                        SwapHTMLParserIDs(myWRDParser, myGroupedShape, myCopiedShape);
                        
                        CommonUtil.WriteCompressionMsg("\tUngrouping");
                        CompressionConfig.wrdActiveDocument.UndoClear();
                        CompressionConfig.wrdTempDocumentGroupedShapes.UndoClear();
                        // Activating the temp document makes the ActiveDocument test in
                        // UngroupCompressRegroupGroupedShape hold, so that document is saved
                        // before splitting.
                        CompressionConfig.wrdTempDocumentGroupedShapes.Activate();

                        Word.Document wrdMainDocument = CompressionConfig.wrdActiveDocument;
                        // wrdActiveDocument is swapped to the temp document for the duration of
                        // the ungroup. Helpers read it to call UndoClear, Repaginate and Undo, so
                        // those calls must land on the temp document. It is restored from wrdMainDocument
                        // right after, and the main document's window is made active again, also
                        // when an exception ends the ungroup.
                        CompressionConfig.wrdActiveDocument = CompressionConfig.wrdTempDocumentGroupedShapes;
                        try
                        {
                            myCopiedShape = (Word.Shape)UngroupCompressRegroupGroupedShape(myCopiedShape, CompressionConfig.wrdTempDocumentGroupedShapes.Shapes, myWRDParser);
                            // A copy that CheckGroupBehavior's undo has left stale throws here,
                            // while the original group is still in place.
                            myCopiedShape.Select(ref missing);
                            myGroupedShape.Select(ref missing);
                            // The original group is deleted only after the copy has been regrouped
                            // and selected without error.
                            myGroupedShape.Delete();
                        }
                        finally
                        {
                            CompressionConfig.wrdActiveDocument = wrdMainDocument;
                            wrdMainDocument.ActiveWindow.Activate();
                        }

                        CommonUtil.WriteCompressionMsg("\tCutting");
                        // The result is copied from the temp document's window and pasted into the
                        // main document's selection. Its position comes from SetShapePosition
                        // below, not from where the paste lands.
                        CompressionConfig.wrdTempDocumentGroupedShapes.ActiveWindow.Activate();

                        myClipboardWrap = new ClipboardWrapper();
                        myClipboardWrap.GetData();

                        myCopiedShape.Select(ref missing);
                        CompressionConfig.wrdTempDocumentGroupedShapes.Application.Selection.Copy();
                        CompressionConfig.wrdActiveDocument.ActiveWindow.Activate();
                        CompressionConfig.wrdActiveDocument.Application.Selection.Paste();
                        myClipboardWrap.SetData();

                        CommonUtil.WriteCompressionMsg("\tSetVitals");
                        // The pasted group is taken as item 1 of the selection's shapes; index is
                        // still the boxed 1 from above.
                        myGroupedShape = CompressionConfig.wrdActiveDocument.Application.Selection.ShapeRange.Item(ref index);
                        ShapeFunctions.SetShapePosition(myGroupedShape, myShapePosInfo);
                        CompressionConfig.wrdTempDocumentGroupedShapes.UndoClear();
                        CompressionConfig.wrdActiveDocument.UndoClear();


                        CommonUtil.WriteCompressionMsg("\tComplete");
                        return myGroupedShape;
                    }
                    else
                    {
                        // Before Word 2007, the group is split and regrouped in the document
                        // itself, against the caller's shapes collection.
                        return (Word.Shape)UngroupCompressRegroupGroupedShape(myGroupedShape, shapesCollection, myWRDParser);
                    }
                }

                catch (Exception ex)
                {
                    CommonUtil.WriteCompressionMsg("\tFailed to compress Grouped Shape");
                    WRDException myWRDException = new WRDException(CompEngineUtil.CEngineRecoverableExpType.FailedToCompressGroupShape, ex, " ID = " + myGroupedShape.ID);
                    myWRDException.ThrowAndLogIfRequired();
                    return myGroupedShape;
                }
            }
            else
            {
                CommonUtil.WriteCompressionMsg("\tNotCompressable");
                return myGroupedShape;
            }
        }



        /// <summary>
        /// Splits a group into its leaf shapes, compresses pictures and text frames among them, and
        /// groups the results again. It returns the regrouped shape, or the group unchanged. Groups
        /// wrapped top and bottom, and groups whose size changes when ungrouped and regrouped, are
        /// returned without being split. Leaf shapes are renamed so the new group can be built from
        /// their names through shapesCollection, which must be the collection that holds them.
        /// </summary>
        static object UngroupCompressRegroupGroupedShape(Word.Shape myGroupedShape, Word.Shapes shapesCollection, WRDHTMLParser myWRDParser)
        {
            //Grouped shapes added during ungrouping will also be in the array somewhere
            object missing = true;
            myGroupedShape.Select(ref missing);
            CommonUtil.WriteCompressionMsg("\t Performing Checks");
            // A failing check throws to the caller before the group is changed.
            ShapeFunctions.ShapeCompressionContinueChecks(myGroupedShape, "Grouped Shame : " + myGroupedShape.Name);


            if (myGroupedShape.WrapFormat.Type == Word.WdWrapType.wdWrapTopBottom)
            {
                CommonUtil.WriteCompressionMsg("\t Grouped T&B - Ingnoring");
                return myGroupedShape;
            }

            CommonUtil.WriteCompressionMsg("\t GetRange");
            Word.Range myAnchor = myGroupedShape.Anchor; //Anchor to the surrounding text on the main doc but we may be in TempDoc atm.

            CommonUtil.WriteCompressionMsg("\t GetVitals");
            // The group's properties are taken before any ungrouping and applied to the new group
            // at the end.
            ShapeProperties myGroupedProp = ShapeFunctions.GetShapeVitals(myGroupedShape, null, true);

            // On false, CheckGroupBehavior has already undone its trial, and the reference it
            // hands back is returned.
            if (!CheckGroupBehavior(ref myGroupedShape, myGroupedProp))
            {
                CommonUtil.WriteCompressionMsg("\t Ungroup Moved");
                return myGroupedShape;
            }

            // True on the Word 2007 path, where CompressGroupedShape activated the temp document;
            // there the document is saved as temp_grouping.doc in TempFolder before splitting.
            if (myAnchor.Application.ActiveDocument == CompressionConfig.wrdTempDocumentGroupedShapes)
            {
                object filename = CompressionConfig.TempFolder + @"\temp_grouping.doc";
                object fileFormat = Word.WdSaveFormat.wdFormatDocument;
                object missingRef = System.Type.Missing;
                CompressionConfig.wrdTempDocumentGroupedShapes.SaveAs(ref filename, ref fileFormat, ref missingRef,
                                            ref missingRef, ref missingRef, ref missingRef, ref missingRef,
                                            ref missingRef, ref missingRef, ref missingRef, ref missingRef,
                                            ref missingRef, ref missingRef, ref missingRef, ref missingRef, ref missingRef);
            }

            ArrayList splitShapes = SplitGroupedShapes(myGroupedShape, myGroupedProp);
            object[] aryNames = new object[splitShapes.Count];

            for (int i = 0; i < splitShapes.Count; i++)
            {
                Word.Shape tempShape = (Word.Shape)splitShapes[i];
                // Each name gets the loop index and a 1 appended, making names distinct within one
                // group: Picture 3 at index 2 becomes Picture 321.
                tempShape.Name = tempShape.Name + i.ToString() + "1";
                CommonUtil.WriteCompressionMsg("\r\n\t" + tempShape.Name);

                // Picture
                if (ShapeFunctions.IsPicture(tempShape))
                {
                    string strOriginalAltText = ShapeFunctions.GetAlternativeText(tempShape);
                    if (myWRDParser.SetNormalShapePath(tempShape))
                    {
                        tempShape = (Word.Shape)WRDUtilFunctions.ParseShape(tempShape, shapesCollection);
                        ShapeFunctions.SetAlternativeText(tempShape, strOriginalAltText);
                    }
                }
                else if (ShapeFunctions.IsTextFrameWithInternal(tempShape))
                {
                    // Textframes need handling independently to retrieve the inline image.
                    tempShape = HandleTextFrames(tempShape, myWRDParser);
                }

                // The replacement, if any, is stored back, so the name collected is that of the
                // shape now in the collection.
                splitShapes[i] = tempShape;
                aryNames[i] = tempShape.Name;
                tempShape.ZOrder(Microsoft.Office.Core.MsoZOrderCmd.msoBringToFront);
            }

            // Selecting the anchor range replaces the current selection before the shapes are
            // picked by name.
            myAnchor.Select(); //Return to TempDoc but Anchor will be  back correct if required.


            CommonUtil.WriteCompressionMsg("\r\n\tRegroup");
            object oShapeNames = aryNames;
            // Range takes the boxed name array and returns those shapes as one ShapeRange. A name
            // not in shapesCollection makes it throw.
            Word.ShapeRange sRange = shapesCollection.Range(ref oShapeNames);
            sRange.Select(ref missing); //This works around a period of time in word where wordapp returned 1 selected shape??




            myGroupedShape = sRange.Group().Ungroup().Group(); //Thats just needed to make it groupable again!

            // Set Selected & Groupped Shape Vitals
            CommonUtil.WriteCompressionMsg("\r\n\tSet Vitals");
            // The properties captured before the first ungroup are applied to the new group.
            ShapeFunctions.SetShapeVitals(myGroupedShape, myGroupedProp);
            CommonUtil.WriteCompressionMsg("\r\n\tGroupedNormal");
            myGroupedShape.Select(ref missing);
            return myGroupedShape;
        }

        /// <summary>
        /// Moves the parser's match from the original group to its copy, then pairs GroupItems by
        /// their 1-based index in both. The copy must therefore have the same item count and order;
        /// a copy with fewer items makes Item throw.
        /// </summary>
        static void SwapHTMLParserIDs(WRDHTMLParser myWRDParser, Word.Shape origShape, Word.Shape copiedShape)
        {
            myWRDParser.ReplaceShapeMatchID(origShape, copiedShape);
            for (int i = 1; i <= origShape.GroupItems.Count; i++)
            {
                object index = i;
                Word.Shape origShapePart = origShape.GroupItems.Item(ref index);
                Word.Shape copiedShapePart = copiedShape.GroupItems.Item(ref index);
                myWRDParser.ReplaceShapeMatchID(origShapePart, copiedShapePart);
            }
        }

        /// <summary>
        /// Runs a trial ungroup and regroup of the group and compares the result against the width
        /// and height captured in myGroupedProp. Undo history is cleared first, so the Undo of up
        /// to 100 steps on a mismatch reverts only this trial. On success, the ref argument holds
        /// the regrouped shape and true is returned. On a mismatch, it holds the trial group, which
        /// the undo has reverted, and false is returned. Example: captured 200 by 100 and regrouped
        /// 200 by 101 gives false.
        /// </summary>
        static bool CheckGroupBehavior(ref Word.Shape myGroupedShape, ShapeProperties myGroupedProp)
        {
            CompressionConfig.wrdActiveDocument.UndoClear();
            Word.ShapeRange myUngroupedObjs = myGroupedShape.Ungroup();
            CompressionConfig.wrdActiveDocument.Repaginate();
            myGroupedShape = myUngroupedObjs.Group();

            // Width and height are compared exactly, so any difference in either counts as a
            // change.
            if (myGroupedShape.Width != myGroupedProp.PosInfo.width || myGroupedShape.Height != myGroupedProp.PosInfo.height)
            {
                object undoTimes = 100;
                CompressionConfig.wrdActiveDocument.Undo(ref undoTimes);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Replaces each picture in a canvas for which the parser finds an image path, walking
        /// CanvasItems by 1-based index and re-reading the count each step. The shapes ParseShape
        /// returns are not kept, and the canvas reference is returned unchanged. Nothing happens
        /// when the parser reports the canvas as not compressible.
        /// </summary>
        static Word.Shape CompressCanvasShape(Word.Shape myShape, WRDHTMLParser myWRDParser, ShapeEventDelegate mtdShapeCompEvent)
        {
            if (myWRDParser.IsGroupedShapeCompressable(myShape))
            {
                for (int pos = 0; pos < myShape.CanvasItems.Count; pos++)
                {
                    object index = pos + 1;
                    Word.Shape tempShape = myShape.CanvasItems.Item(ref index);
                    CommonUtil.WriteCompressionMsg("\r\n\t" + tempShape.Name);
                    if (ShapeFunctions.IsPicture(tempShape) && myWRDParser.SetNormalShapePath(tempShape))
                    {
                        tempShape = (Word.Shape)ParseShape(tempShape, myShape.CanvasItems);
                    }
                }
            }

            return myShape;
        }

        #endregion

        /// <summary>
        /// Tags the page background with the image paths found in the HTML and compresses it, but
        /// only when its fill is a picture. If reading Fill throws, the method returns quietly. For
        /// each &lt;v:background in the page text, the text from the next &lt;v:fill up to the
        /// following &gt; is cut out. Its src value is appended to strHtmlFolder, so the folder
        /// must end with a separator.
        /// </summary>
        private static void AnalyseBackGroundAndCompress(string strHTMLPage, Word.Shape backGround, string strHtmlFolder, Word.Document docCurrentDoc)
        {
            try
            {
                Word.FillFormat backGroundFill = backGround.Fill;
            }
            catch
            {
                return;
            }

            if (backGround.Fill.Type == MsoFillType.msoFillPicture)
            {
                MatchCollection matchBackgrounds = Regex.Matches(strHTMLPage, "<v:background");
                foreach (Match m in matchBackgrounds)
                {
                    int intBgStart = m.Index;

                    // If no <v:fill follows, IndexOf gives -1 and the next IndexOf throws
                    // ArgumentOutOfRangeException, which leaves this method. Example: for <v:fill
                    // src="a.jpg"/> the substring is <v:fill src="a.jpg"/ without the closing
                    // bracket.
                    int intSrcStart = strHTMLPage.IndexOf("<v:fill", intBgStart);
                    int intSrcEnd = strHTMLPage.IndexOf(">", intSrcStart);
                    string strSrc = strHTMLPage.Substring(intSrcStart, intSrcEnd - intSrcStart);
                    string strExactSrc = CompEngineUtil.CommonHTMLParser.GetValueFromIdentifier(strSrc, "src");

                    ShapeFunctions.AddTagInfo(backGround, strHtmlFolder + strExactSrc);
                }
                // Compression runs once, after every background match has been tagged.
                ShapeFunctions.CompressBackground(backGround, docCurrentDoc);
            }
        }

        /// <summary>
        /// Throws a plain Exception when the number of listed shapes differs from the number of
        /// HTML matches, after logging both. Example: 3 shapes and 2 matches log Pic Count = 3 ,
        /// HTML Count = 2.
        /// </summary>
        private static void CheckArrayHTMLMatchCounts(int intArraySize, int intHTMLMatchCount, ShapeType myShapeType)
        {
            if (intArraySize != intHTMLMatchCount)
            {
                CommonUtil.WriteCompressionMsg("\r\n\r\nMismatch  " + myShapeType.ToString() + "Pic Count = " + intArraySize + " , HTML Count = " + intHTMLMatchCount);
                throw new Exception("HTML image - Word." + myShapeType.ToString() + " mismatch occured.");
            }
        }

        /// <summary>
        /// Returns the document active in the shape's Word application, which is not looked up from
        /// the shape itself. A Shape is handled by the first block. Anything else is cast to
        /// InlineShape, since the second block only runs when the first did not return, and any
        /// other type throws InvalidCastException.
        /// </summary>
        private static Word.Document GetDocumentFromShape(object myShape)
        {
            if (myShape is Word.Shape)
            {
                Word.Shape shape = (Word.Shape)myShape;
                return shape.Application.ActiveDocument;
            };
            {
                Word.InlineShape inline = (Word.InlineShape)myShape;
                return inline.Application.ActiveDocument;
            };
        }

        /// <summary>
        /// Same lookup for a Shapes or InlineShapes collection, with the same active-document
        /// result and cast rule.
        /// </summary>
        private static Word.Document GetDocumentFromCollection(object myShape)
        {
            if (myShape is Word.Shapes)
            {
                Word.Shapes shape = (Word.Shapes)myShape;
                return shape.Application.ActiveDocument;
            };
            {
                Word.InlineShapes inline = (Word.InlineShapes)myShape;
                return inline.Application.ActiveDocument;
            };
        }

        /// <summary>
        /// Full path of the document that GetDocumentFromShape returns, which is the active
        /// document of that Word application.
        /// </summary>
        private static string GetDocumentNameFromShape(object myShapeColl)
        {
            Word.Document wrdDoc = WRDUtilFunctions.GetDocumentFromShape(myShapeColl);
            return wrdDoc.FullName;
        }

        /// <summary>
        /// Full path of the active document found through GetDocumentFromCollection.
        /// </summary>
        private static string GetDocumentNameFromCollection(object myShapeColl)
        {
            Word.Document wrdDoc = WRDUtilFunctions.GetDocumentFromCollection(myShapeColl);
            return wrdDoc.FullName;
        }

        /// <summary>
        /// Ungroups myShape and returns its leaf shapes in ungroup order, recursing into any member
        /// that is itself a group. Example: a group of A, a group of B and C, and D gives A, B, C,
        /// D. The ungrouped members are copied into tempList before being looked at, so recursive
        /// ungrouping does not change the range being walked.
        /// </summary>
        private static ArrayList SplitGroupedShapes(Word.Shape myShape, ShapeProperties myGroupedProp)
        {
            ArrayList splitShapes = new ArrayList();

            // Seperate Shapes from Grouped Shapes
            ArrayList tempList = new ArrayList();
            Word.ShapeRange ungroupedShapes = myShape.Ungroup();
            foreach (Word.Shape newShape in ungroupedShapes)
            {
                tempList.Add(newShape);
            }

            //Deal with all the shapes now part of the parent shape
            for (int pos = 0; pos < tempList.Count; pos++)
            {
                Word.Shape newShape = (Word.Shape)tempList[pos];
                // Has it been made grouped again
                if (ShapeFunctions.IsGroupedShape(newShape))
                {
                    //Deal with it
                    ArrayList postSplitArray = SplitGroupedShapes(newShape, myGroupedProp);
                    for (int j = 0; j < postSplitArray.Count; j++)
                    {
                        Word.Shape postShape = (Word.Shape)postSplitArray[j];
                        splitShapes.Add(postShape);
                    }
                }
                else
                {
                    splitShapes.Add(newShape);
                }
            }
            return splitShapes;
        }


        /// <summary>
        /// Checkpoint for stop requests. The flag is cleared before throwing, so the next pass
        /// starts normally. The plain Exception leaves the current pass unless a caller catches it.
        /// </summary>
        private static void KillIfRequired()
        {
            if (WRDUtilFunctions.blStopExecution)
            {
                WRDUtilFunctions.blStopExecution = false;
                throw new Exception("Stoping Execution");
            }
        }
        #endregion

        #region Shape Parsing Functions - myShape Can be 1 of [Shape / InlineShape]

        /// <summary>
        /// Replaces one Shape or InlineShape through ManageShapeCompression and returns the result,
        /// or the shape passed in when nothing came back. WRDException failures are logged unless
        /// their code is CE_R0009. Any other exception is wrapped as a recoverable Unknown with the
        /// image name. Returning the original reference on failure is what lets callers detect a
        /// replacement by comparing references.
        /// </summary>
        private static object ParseShape(object myShape, object myShapeColl)
        {
            if (WRDCompInterface.AllowKillOfWord)
            {
                // When the engine may stop Word, the winword process is set to Idle priority
                // before each replacement.
                JaltaTia.CommonLibrary.CommonUtil.SetProcessPriorityLevel("winword", ProcessPriorityClass.Idle);
            }

            object oShape = null;
            // The tag value is read only to log the image's file name and to name it in the
            // wrapped exception.
            string strValue = ShapeFunctions.GetTagInfo(myShape);

            string strImgName= CommonUtil.GetFileNameFromPath(strValue);
            CommonUtil.WriteCompressionMsg("\t"+strImgName);
            try
            {
                oShape = ManageShapeCompression(myShape, myShapeColl);
            }
            catch (WRDException expWRDEx)
            {
                CommonUtil.WriteCompressionMsg("\tFAILED - Known");
                if (expWRDEx.ErrorCode != "CE_R0009")
                {
                    expWRDEx.LogIfRequired();
                }
            }
            catch (Exception expEx)
            {
                CommonUtil.WriteCompressionMsg("\tFAILED - Unknown");
                WRDException expWRDEx = new WRDException(CompEngineUtil.CEngineRecoverableExpType.Unknown, expEx, "Matched image = " + strImgName);
                expWRDEx.ThrowAndLogIfRequired();
            }
            finally
            {
                if (oShape == null && myShape != null)
                {
                    oShape = myShape;
                }
            }

            try
            {
                // The undo history of the active document is cleared after each replacement;
                // CompressGroupedShape may have swapped that document for a temp document.
                // Failures here are ignored.
                CompressionConfig.wrdActiveDocument.UndoClear();
            }
            catch { }

            CommonUtil.WriteCompressionMsg("\tFinished");
            // Return the compressed, not necessarily the resulting parsed. This is because we need to return the compressed shape
            // for special occasions like when doing overlap calculations.

            return oShape;
        }

        /// <summary>
        /// Sends the shape to ShapeFunctions.CompressImage only when CommonImage.GetFileExt
        /// classifies its tag value as an image type. Otherwise the shape is returned as passed,
        /// and ParseShape then treats it as unchanged.
        /// </summary>
        private static object ManageShapeCompression(object myShape, object myShapeColl)
        {
            string strValue = ShapeFunctions.GetTagInfo(myShape);
            ImageType myImageType = CommonImage.GetFileExt(strValue);
            if (myImageType != ImageType.NonImage)
            {
                return ShapeFunctions.CompressImage(myShape, myShapeColl);
            }
            else
            {
                return myShape;
            }
        }
        #endregion

    }
}
