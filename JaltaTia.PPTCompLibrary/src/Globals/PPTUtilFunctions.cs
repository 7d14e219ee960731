/*
 * Compresses the pictures in an open PowerPoint presentation by matching its shapes against an
 * HTML export of the slides. CopyLocalAndOpenPresentation copies the input into
 * CompressionConfig.TempFolder and opens it through OpenPresentation, which also stores it in
 * CompressionConfig.ActivePresentation. AddObjectIDsForHTML stamps picture and grouped shapes with
 * their IDs so they can be recognized later. HandleSlide then reads one exported slide page and
 * walks that slide's shapes: each picture, or each picture inside a group, may be swapped for a
 * compressed copy, with groups regrouped afterwards, and then the background is handled.
 * GetHiddenSlides and SetHiddenSlides form a pair that unhides every slide and later restores the
 * saved flags.
 */
using System;
using System.Collections;
using System.IO;
using System.Text.RegularExpressions;
using System.Collections.Generic;
using System.Diagnostics;
using Microsoft.Office.Interop.PowerPoint;
using Microsoft.Win32;
using Office = Microsoft.Office.Core;
using JaltaTia.CommonLibrary;
using JaltaTia.CommonLibrary.Compression;
using JaltaTia.CommonLibrary.CompEngineUtil;
using JaltaTia.CommonLibrary.LocalMachine;
using JaltaTia.PPTCompLibrary.Compression;
using PPT = Microsoft.Office.Interop.PowerPoint;

namespace JaltaTia.PPTCompLibrary.Globals
{
    class PPTUtilFunctions
    {


        /// <summary>
        /// Allocates a new array sized to slides.Count, saves each slide's Hidden state into it
        /// from index zero, then unhides that slide. Slides.Item is 1-based, which is why it is
        /// called with i + 1.
        /// </summary>
        internal static void GetHiddenSlides(Slides slides, ref Office.MsoTriState[] blHiddenSlides)
        {
            blHiddenSlides = new Office.MsoTriState[slides.Count];
            for (int i = 0; i < slides.Count; i++)
            {
                Slide xSlide = slides.Item(i + 1);
                blHiddenSlides[i] = xSlide.SlideShowTransition.Hidden;
                xSlide.SlideShowTransition.Hidden = Office.MsoTriState.msoFalse;
            }
        }
        /// <summary>
        /// Writes back the flags saved by GetHiddenSlides by position. The array needs at least
        /// slides.Count entries, so slides must not be added between the two calls.
        /// </summary>
        internal static void SetHiddenSlides(Slides slides, Office.MsoTriState[] blHiddenSlides)
        {

            for (int i = 0; i < slides.Count; i++)
            {
                Slide xSlide = slides.Item(i + 1);
                xSlide.SlideShowTransition.Hidden = blHiddenSlides[i];                
            }
        }

        /// <summary>
        /// Works on a copy rather than the original file. It clears the read-only attribute, copies
        /// the file into the temp folder under the same name, overwriting any file already there,
        /// and opens the copy. Each failing step becomes a fatal PPTException of its own type. For
        /// example, C:\docs\a.ppt with TempFolder C:\tmp is copied to C:\tmp\a.ppt.
        /// </summary>
        internal static Presentation CopyLocalAndOpenPresentation(Microsoft.Office.Interop.PowerPoint.Application pptApp, ref string strInputFileName)
        {
            Presentation pptPres = null;

            if (!File.Exists(strInputFileName))
            {
                throw new PPTException(CEngineFatalExpType.InputFileDoesntExists);
            }

            string newFileName = "";
			try
			{
				CommonUtil.WriteCompressionMsg("\tMakeReadOnly");
				CommonUtil.MakeNotReadOnly(strInputFileName);
			}
            catch (Exception exp)
            {
                throw new PPTException(CEngineFatalExpType.FailedToMakeReadOnly, exp);
            }

            try
            {
                CommonUtil.WriteCompressionMsg("\tDoCopy");
                newFileName = CompressionConfig.TempFolder + "\\" + CommonUtil.GetFileNameFromPath(strInputFileName);
                File.Copy(strInputFileName, newFileName, true);
                // The ref parameter now names the temp copy, so the caller goes on with the copy's
                // path rather than the original's.
                strInputFileName = newFileName;
            }
            catch (Exception exp)
            {

                throw new PPTException(CEngineFatalExpType.FailedToInputCopyLocal, exp, newFileName);
            }
            pptPres = OpenPresentation(pptApp, strInputFileName);
            // Even the local copy can open read-only, and that case is treated as fatal.
            if (pptPres.ReadOnly == Office.MsoTriState.msoTrue)
            {
                    throw new PPTException(CEngineFatalExpType.InputFileReadOnly);
            }
            return pptPres;
        }

        /// <summary>
        /// A MsgBoxKiller registered for the PPTPassword box type runs only while Open is in
        /// progress. The presentation is stored in CompressionConfig.ActivePresentation only when
        /// opening succeeds; any Open failure becomes a FailedToOpenInput PPTException.
        /// </summary>
        public static Presentation OpenPresentation(Microsoft.Office.Interop.PowerPoint.Application pptApp, string strInputPres)
        {
            Presentation pptPres = null;
            MsgBoxKiller msgKiller = new MsgBoxKiller(5000);
            try
            {
                MsgBoxDetails aMsgBox = new MsgBoxDetails(MsgBoxType.PPTPassword);
                msgKiller.AddMsgBox(aMsgBox);
                msgKiller.Start();
                CommonUtil.WriteCompressionMsg("\tOpening");
                // The three flags are ReadOnly, Untitled and WithWindow, all false, so the file
                // opens editable, keeps its name and has no document window.
                pptPres = pptApp.Presentations.Open(strInputPres, Office.MsoTriState.msoFalse, Office.MsoTriState.msoFalse, Office.MsoTriState.msoFalse);
            }
            catch (Exception exp)
            {
                throw new PPTException(CEngineFatalExpType.FailedToOpenInput, exp);
            }
            finally
            {
                // The finally block stops the killer whether Open succeeded or threw, then forces
                // a collection and waits for finalizers before returning.
                msgKiller.Abort();
                msgKiller = null;
                GC.Collect();
                GC.WaitForPendingFinalizers();
            }
            // MatchAndCompressGroupedShape reads this value later to add a scratch slide, so it
            // must be set before any slide is handled.
            CompressionConfig.ActivePresentation = pptPres;
            return pptPres;

        }


        /// <summary>
        /// Tags shapes on every slide, on each design's slide master and on its title master when
        /// there is one, and on the notes and handout masters. Each design's name also gets a
        /// designid identifier; for example, design index 2 adds designid='2' through
        /// AddCustomIdentiferToString.
        /// </summary>
        internal static void AddObjectIDsForHTML(Presentation pptPres)
        {
            CommonUtil.WriteCompressionMsg("\tSlide Shapes");
            foreach (Slide aSlide in pptPres.Slides)
            {
                AddShapeIDsToAltTexts(aSlide.Shapes);
            }

            CommonUtil.WriteCompressionMsg("\tTitle Slide Master ");
            foreach (Design aDesign in pptPres.Designs)
            {
                AddShapeIDsToAltTexts(aDesign.SlideMaster.Shapes);
                String customName = "designid='" + aDesign.Index + "'";
                aDesign.Name = CommonUtil.AddCustomIdentiferToString(aDesign.Name, customName);
                if (aDesign.HasTitleMaster == Office.MsoTriState.msoTrue)
                {
                    AddShapeIDsToAltTexts(aDesign.TitleMaster.Shapes);
                }
            }
            CommonUtil.WriteCompressionMsg("\tnotes Handout Master ");
            AddShapeIDsToAltTexts(pptPres.NotesMaster.Shapes);
            AddShapeIDsToAltTexts(pptPres.HandoutMaster.Shapes);
        }

        /// <summary>
        /// Only groups and pictures are marked, and any other top-level shape is left as it is. A
        /// group gets its ID in its alt text plus a jaltatia_id_group tag. Each of its GroupItems,
        /// of any type, gets its own ID, a jaltatia_id_standard tag and cleared picture effects. A
        /// standalone picture is treated like a group member.
        /// </summary>
        private static void AddShapeIDsToAltTexts(Shapes aryShapes)
        {
            Microsoft.Office.Interop.PowerPoint.Shape myShape;
            foreach (object shapeObj in aryShapes)
            {
                myShape = (Microsoft.Office.Interop.PowerPoint.Shape)shapeObj;
                if (ShapeFunctions.IsGroupedShape(myShape))
                {
                    myShape.AlternativeText = CommonUtil.AddCustomIdentiferToString(myShape.AlternativeText, myShape.Id.ToString());
                    myShape.Tags.Add("jaltatia_id_group", myShape.Id.ToString());

                    foreach (Microsoft.Office.Interop.PowerPoint.Shape aShape in myShape.GroupItems)
                    {
                        aShape.AlternativeText = CommonUtil.AddCustomIdentiferToString(aShape.AlternativeText, aShape.Id.ToString());
                        aShape.Tags.Add("jaltatia_id_standard", aShape.Id.ToString());
                        ClearPicAlteringProperties(aShape);
                    }
                }
                else if (ShapeFunctions.IsPicture(myShape))
                {
                    myShape.AlternativeText = CommonUtil.AddCustomIdentiferToString(myShape.AlternativeText, myShape.Id.ToString());
                    myShape.Tags.Add("jaltatia_id_standard", myShape.Id.ToString());
                    ClearPicAlteringProperties(myShape);
                }
            }
        }

        /// <summary>
        /// Hides the outline, a fill that is not a picture fill, the 3-D effect and the shadow.
        /// Each property sits in its own try with an empty catch, so one that is not supported on a
        /// shape does not stop the others from being cleared.
        /// </summary>
        private static void ClearPicAlteringProperties(Microsoft.Office.Interop.PowerPoint.Shape myShape)
        {
            if (myShape.Line != null)
            {
                try
                {
                    myShape.Line.Visible = Office.MsoTriState.msoFalse;
                }
                catch
                {

                }
            }
            if (myShape.Fill != null)
            {
                try
                {
                    if (myShape.Fill.Type != Office.MsoFillType.msoFillPicture)
                    {
                        myShape.Fill.Visible = Office.MsoTriState.msoFalse;
                    }
                }
                catch
                {

                }
            }
            if (myShape.ThreeD != null)
            {
                try
                {
                    myShape.ThreeD.Visible = Office.MsoTriState.msoFalse;
                }
                catch
                {

                }
            }
            if (myShape.Shadow != null)
            {
                try
                {
                    myShape.Shadow.Visible = Office.MsoTriState.msoFalse;
                }
                catch
                {

                }
            }
        }

        /// <summary>
        /// Reads the number that follows ident up to the next space, then the text between
        /// the first "GoToSld('" after the number and the "')" that follows it.
        /// </summary>
        internal static string GetSlideLink(string strOutlineHTMLPage,Match aMatch, string ident, ref int slideNumber)
        {
            // Example: in "id=slide3 onclick=GoToSld('slide0003.htm')", with ident "id=slide"
            // matched at 0, the number spans index 8 up to the space at 9. slideNumber becomes 3
            // and the method returns slide0003.htm. If no space follows, IndexOf gives -1 and
            // Substring throws; a non-numeric span makes int.Parse throw.
            int intNumberStart = aMatch.Index + ident.Length;
            int intNumberEnd = strOutlineHTMLPage.IndexOf(" ", intNumberStart);
            slideNumber = int.Parse(strOutlineHTMLPage.Substring(intNumberStart, intNumberEnd - intNumberStart));
            string identStart = "GoToSld('";
            // The search starts at the end of the number, so the link taken is the first one after
            // this entry, not an earlier one on the page.
            int intLinkStart = strOutlineHTMLPage.IndexOf(identStart, intNumberEnd) + identStart.Length;
            int intLinkEnd = strOutlineHTMLPage.IndexOf("')", intLinkStart);            
            return strOutlineHTMLPage.Substring(intLinkStart, intLinkEnd - intLinkStart);
        }
        /// <summary>
        /// Reads one exported slide page. Unless its extension is xml (case-insensitive), the page
        /// text may be replaced by a sibling XML file that the page names. It then logs the slide
        /// and scans the page against that slide's shapes and background.
        /// </summary>
        internal static void HandleSlide(string strSlideNumber, string strHTMLSlidePath, Shapes aryOrigShapes, ShapeRange slideBackground)
        {                        
            string strHTMLSlidePage = CommonUtil.ReadHTMLFile(strHTMLSlidePath);
            string strHTMLFileExt = CommonUtil.GetFileExt(strHTMLSlidePath);
            if (strHTMLFileExt.ToLower() != "xml")
            {
                FindEmbeddedXMLLink(strHTMLSlidePath, strHTMLFileExt, ref  strHTMLSlidePage);
            }
            string aFileName = CommonUtil.GetFileOrFolderName(strHTMLSlidePath);
            CommonUtil.WriteCompressionMsg("\r\n\r\nSlideNumber : " + strSlideNumber + "\t" + aFileName);
                  
            ScanHTMLandCompressSlide(strSlideNumber, strHTMLSlidePage, aryOrigShapes, slideBackground, aFileName);

        }

        /// <summary>
        /// Every shape on the slide is listed, not just pictures. The per-shape pass runs only when
        /// the list is non-empty, while the background check always runs.
        /// </summary>
        private static void ScanHTMLandCompressSlide(string strSlideNumber, string strHTMLSlidePage, Shapes shapesCollection, ShapeRange slideBackGround, string strHtmlFileName)
        {
            string outputHTMLFolder = CompressionConfig.OutputHTMLFolder;

            ArrayList aryShapes = BuildPicShapeArray(shapesCollection);

            PPTHTMLParser myPPTParser = new PPTHTMLParser(strHTMLSlidePage, outputHTMLFolder, strSlideNumber);


            if (aryShapes.Count > 0)
            {
                CompressAllShapes(aryShapes, shapesCollection, myPPTParser);
            }

            MatchAndCompressBackGround(strHTMLSlidePage, slideBackGround);
        }
        /// <summary>
        /// Each entry is looked up again by ID rather than through its stored handle, because
        /// earlier iterations can delete, replace or regroup shapes in the same collection. The
        /// custom identifier is stripped from the alt text of pictures and groups. A picture is
        /// replaced only when SetPictureShapePath returns true, while a group is handed to
        /// MatchAndCompressGroupedShape.
        /// </summary>
        private static void CompressAllShapes(ArrayList aryShapes, Shapes shapeCollection, PPTHTMLParser myPPTParser)
        {


            for (int i = 0; i < aryShapes.Count; i++)
            {
                ShapeObject mySO = (ShapeObject)(aryShapes[i]);
                Microsoft.Office.Interop.PowerPoint.Shape aShape = ShapeFunctions.FindShapeFromCollection(mySO, shapeCollection);
                
                if (aShape != null)
                {

                    CommonUtil.WriteCompressionMsg("\r\n\r\n" + aShape.Name + " : " + aShape.Id);
                    
                    if (ShapeFunctions.IsPicture(aShape))
                    {
                        aShape.AlternativeText = CommonUtil.RemoveCustomIdentiderFromString(aShape.AlternativeText);
                        if (myPPTParser.SetPictureShapePath(aShape))
                        {
                            aShape = ParseShape(aShape, shapeCollection);
                        }
                    }
                    else if (ShapeFunctions.IsGroupedShape(aShape))
                    {
                        aShape.AlternativeText = CommonUtil.RemoveCustomIdentiderFromString(aShape.AlternativeText);
                        aShape = MatchAndCompressGroupedShape(aShape, shapeCollection, myPPTParser);
                    }
                    try
                    {
                        // Every found shape, of any type, is brought to the front in list order,
                        // so the last one processed ends up frontmost and the stacking follows the
                        // enumeration order.
                        aShape.ZOrder(Office.MsoZOrderCmd.msoBringToFront);
                    }
                    catch
                    {
                        //sometimes it fails and i do not know why 
                    }
                
                }
                else
                {
                    // A shape that cannot be found again is only logged and left where it is.
                    CommonUtil.WriteCompressionMsg("\r\n\r\nFailed - Couldnt find shape.  ID = " + mySO.ID);
                }
            }

        }

        /// <summary>
        /// If the parser reports the group as compressible, its position and vitals are saved
        /// first. The group is then flattened into leaf shapes, and any picture with a compressed
        /// image is replaced. The leaves are regrouped by name and the saved vitals are reapplied.
        /// If the parser says no, the group is returned untouched.
        /// </summary>
        private static Microsoft.Office.Interop.PowerPoint.Shape MatchAndCompressGroupedShape(Microsoft.Office.Interop.PowerPoint.Shape myGroupedShape, Microsoft.Office.Interop.PowerPoint.Shapes shapesCollection, PPTHTMLParser myPPTParser)
        {
            if (myPPTParser.IsGroupedShapeCompressable(myGroupedShape))
            {
                ShapePosInfo myGroupShapePosition = ShapeFunctions.GetShapePosition(myGroupedShape);
                ShapeProperties myGroupedProperties = ShapeFunctions.GetGroupedVitals(myGroupedShape, shapesCollection);
                
                ArrayList myShapes = SplitGroupedShapes(myGroupedShape); /*this reurns each shape at a point in its parent groups position*/

                // Range accepts shape names, so this array must always hold the current name of
                // each leaf, including any replacement shape.
                object[] arySelectShapes = new object[myShapes.Count];

                for (int i = 0; i < myShapes.Count; i++)
                {
                    Microsoft.Office.Interop.PowerPoint.Shape aShape = (Microsoft.Office.Interop.PowerPoint.Shape)myShapes[i];
                    CommonUtil.WriteCompressionMsg("\r\n\t" + aShape.Name);
                    arySelectShapes[i] = aShape.Name;
                    if (ShapeFunctions.IsPicture(aShape))
                    {
                        /*myPPTParser.SetPicturePath return true if it has been compressed - we need to replace it*/
                        if (myPPTParser.SetPictureShapePath(aShape))
                        {
                            aShape = ParseShape(aShape, shapesCollection); /*replace shape handle*/
                        }
                        /*you need to update or set the shape in the Array all the time as we use the array to regroup the shapes*/
                        myShapes[i] = aShape;
                        arySelectShapes[i] = aShape.Name;

                    }
                    // Every leaf, picture or not, is brought forward in flattened order, which
                    // keeps their relative stacking inside the rebuilt group.
                    aShape.ZOrder(Office.MsoZOrderCmd.msoBringToFront);
                }
                
                try
                {
                    myGroupedShape = shapesCollection.Range(arySelectShapes).Group();
                    CommonUtil.WriteCompressionMsg("\r\n\tGroupedNormal");
                }
                catch
                {
                    // Fallback when grouping by name fails. A blank slide is appended at the end,
                    // so the indexes of existing slides do not shift, and the regroup is built
                    // there through the clipboard. The scratch slide is deleted in finally even
                    // when that fails, and the failure is rethrown as a recoverable
                    // FailedToRegroupShape.
                    Slide aSlide = CompressionConfig.ActivePresentation.Slides.Add(CompressionConfig.ActivePresentation.Slides.Count + 1, PpSlideLayout.ppLayoutBlank);
                    try
                    {
                        myGroupedShape = GroupShapes(myShapes, shapesCollection, aSlide.Shapes);
                    }
                    catch (Exception exp)
                    {
                        throw new PPTException(PPTRecoverableExpType.FailedToRegroupShape, exp);
                    }
                    finally
                    {
                        aSlide.Delete();
                    }
                    CommonUtil.WriteCompressionMsg("\r\nGroupedCopy");
                }

                // Reapplies the properties captured before ungrouping to whichever new group was
                // produced.
                ShapeFunctions.SetGroupedVitals(myGroupedShape, myGroupedProperties);
            }
            return myGroupedShape;
        }

        /// <summary>
        /// Acts only on picture-filled backgrounds. It takes the first &lt;v:background in the
        /// page, then the first &lt;v:fill tag after it, and reads that tag's src value. For
        /// example, src="slide0001_image002.jpg" gives OutputHTMLFolder + "slide0001_image002.jpg",
        /// and that path is passed to CompressBackground.
        /// </summary>
        private static void MatchAndCompressBackGround(string strHTMLPage, ShapeRange backGround)
        {
            string outputHTMLFolder = CompressionConfig.OutputHTMLFolder;
            if (backGround.Fill.Type == Office.MsoFillType.msoFillPicture)
            {
  
                MatchCollection matchedBackGrounds = Regex.Matches(strHTMLPage, "<v:background");
                if (matchedBackGrounds.Count > 0)
                {
                    Match foundBackGround = matchedBackGrounds[0];
                    int start = foundBackGround.Index;
                    int end = strHTMLPage.IndexOf("</v:background>", start);
                    
                    int intFillStart = strHTMLPage.IndexOf("<v:fill", start);
                    int intFillEnd = strHTMLPage.IndexOf(">", intFillStart);
                    string aIdent = strHTMLPage.Substring(intFillStart, intFillEnd - intFillStart);

                    string ImagePath = outputHTMLFolder + CommonHTMLParser.GetValueFromIdentifier(aIdent, "src");
                    ShapeFunctions.CompressBackground(backGround, ImagePath);
                }
            }
        }


        /// <summary>
        /// Ungroups the shape and recurses into nested groups depth-first, so the result holds only
        /// non-group shapes in ShapeRange order. Ungroup dissolves the original group, so the
        /// caller has to regroup the result.
        /// </summary>
        private static ArrayList SplitGroupedShapes(Microsoft.Office.Interop.PowerPoint.Shape myShape)
        {
            ArrayList shapes = new ArrayList();
            Microsoft.Office.Interop.PowerPoint.ShapeRange myUnGroup = myShape.Ungroup(); 
            //we need to get a array of the returned shapes here as accessing by its name sometimes get you another shape

            for (int i = 0; i < myUnGroup.Count; i++)
            {

                Microsoft.Office.Interop.PowerPoint.Shape aShape = myUnGroup.Item(i + 1);
                
                if (ShapeFunctions.IsGroupedShape(aShape))
                {
                    shapes.AddRange(SplitGroupedShapes(aShape));
                }
                else
                {
                    shapes.Add(aShape);
                }
            }


            return shapes;
        }

        /// <summary>
        /// For each shape it records the position, copies the shape, deletes it from the slide,
        /// pastes it onto the scratch slide and restores the position. Because the scratch slide
        /// starts blank and shapes are pasted in order, they sit at indexes 1..n; with three shapes
        /// the range is {1, 2, 3}. The new group is then copied back into the original collection.
        /// The clipboard is read before the loop and restored after the final paste.
        /// </summary>
        private static Microsoft.Office.Interop.PowerPoint.Shape GroupShapes(ArrayList shapesToGroup, Microsoft.Office.Interop.PowerPoint.Shapes shapeCollection, Microsoft.Office.Interop.PowerPoint.Shapes tempShapes)
        {
            object[] myGroupIndexes = new object[shapesToGroup.Count];

            ClipboardWrapper myClip = new ClipboardWrapper();
            myClip.GetData();
            for (int i = 0; i < shapesToGroup.Count; i++)
            {
                Microsoft.Office.Interop.PowerPoint.Shape currentShape = (Microsoft.Office.Interop.PowerPoint.Shape)(shapesToGroup[i]);
                ShapePosInfo myTempPos = ShapeFunctions.GetShapePosition(currentShape);

                currentShape.Copy();
                currentShape.Delete();

                Microsoft.Office.Interop.PowerPoint.Shape tempCopy = tempShapes.Paste().Item(1);
                ShapeFunctions.SetShapePosition(tempCopy, myTempPos);

                myGroupIndexes[i] = i + 1;
            }
            Microsoft.Office.Interop.PowerPoint.Shape copiedGrouped = null;

            Microsoft.Office.Interop.PowerPoint.Shape grouped = tempShapes.Range(myGroupIndexes).Group();
            grouped.Copy();

            copiedGrouped = shapeCollection.Paste().Item(1);
            myClip.SetData();
            return copiedGrouped;
        }
        /// <summary>
        /// Wraps each shape with its Id and handle. A null collection gives an empty list.
        /// </summary>
        private static ArrayList BuildPicShapeArray(Microsoft.Office.Interop.PowerPoint.Shapes myShapes)
        {
            ArrayList altShapes = new ArrayList();
            if (myShapes != null)
            {
                foreach (Microsoft.Office.Interop.PowerPoint.Shape aShape in myShapes)
                {
                    ShapeObject mySO = new ShapeObject();
                    mySO.ID = aShape.Id;
                    mySO.myShape = aShape;
                    altShapes.Add(mySO);
                }
            }
            return altShapes;

        }



        private static void FindEmbeddedXMLLink(string strHTMLSlidePath, string strHTMLFileExt, ref string strHTMLSlidePage)
        {
            // For example, if GetFileExt returns htm for slide0001.htm, the name becomes
            // slide0001.xml. The name is used as a regex pattern, so its dot matches any
            // character, and the XML file is loaded only when the name occurs in the page.
            string xmlFileName = CommonUtil.GetFileNameFromPath(strHTMLSlidePath).Replace(strHTMLFileExt, "") + "xml";
            MatchCollection foundXMLLinks = Regex.Matches(strHTMLSlidePage, xmlFileName);

            if (foundXMLLinks.Count > 0)
            {
                string aFolder = CommonUtil.GetFolderFromFilePath(strHTMLSlidePath);
                string xmlPath = aFolder + xmlFileName;
                strHTMLSlidePage = CommonUtil.ReadHTMLFile(xmlPath);
            }
        }
        private static Microsoft.Office.Interop.PowerPoint.Shape ParseShape(Microsoft.Office.Interop.PowerPoint.Shape currentShape, Microsoft.Office.Interop.PowerPoint.Shapes shapeCollection)
        {
            // When AllowKillOFPPT is set, the powerpnt process priority is lowered to Idle before
            // compressing.
            if (PPTCompInterface.AllowKillOFPPT)
            {
                CommonUtil.SetProcessPriorityLevel("powerpnt", ProcessPriorityClass.Idle);
            }
            


            Microsoft.Office.Interop.PowerPoint.Shape newShape = null;
            string origHTMLBasePath = currentShape.Tags.Item("ImagePath");
            string imageName = CommonUtil.GetFileNameFromPath(origHTMLBasePath);

            CommonUtil.WriteCompressionMsg("\t" + imageName);
            
            // A known PPTException is logged unless its code is CE_R0009. Any other exception is
            // wrapped as an Unknown recoverable PPTException that names the image and passed to
            // ThrowAndLogIfRequired.
            try
            {
                newShape = ManageShapeCompression(currentShape, shapeCollection);
            }
            catch (PPTException exp)
            {
                CommonUtil.WriteCompressionMsg("\tFAILED - Known");
                if (exp.ErrorCode != "CE_R0009")            // CE_R0009 = well formed images - logged by composition engine
                {
                    exp.LogIfRequired();
                }
            }
            catch (Exception exp)
            {
                CommonUtil.WriteCompressionMsg("\tFAILED - Unknown");
                PPTException pptExp = new PPTException(CEngineRecoverableExpType.Unknown, exp, "Matched image = " + imageName);
                pptExp.ThrowAndLogIfRequired();
            }
            finally
            {
                // When compression returns null or a PPTException is caught, the original shape is
                // handed back, so callers always keep a valid handle in that case.
                if (newShape == null)
                {
                    if (currentShape != null)
                    {
                        newShape = currentShape;
                    }
                }

            }

            CommonUtil.WriteCompressionMsg("\tFinished");
            return newShape;
        }


        /// <summary>
        /// WMZ sources are skipped and the method returns null, which ParseShape turns back into
        /// the original shape. Every other type goes to CompressImage.
        /// </summary>
        private static Microsoft.Office.Interop.PowerPoint.Shape ManageShapeCompression(Microsoft.Office.Interop.PowerPoint.Shape currentShape, Microsoft.Office.Interop.PowerPoint.Shapes shapeCollection)
        {


            string strImageType = currentShape.Tags.Item("ImageType");
            string strOrigSource = currentShape.Tags.Item("ImagePath");

            ImageType myType = CommonImage.GetFileExt(strOrigSource);
            Microsoft.Office.Interop.PowerPoint.Shape retShape = null;
            if (myType != ImageType.WMZ)
            {
                return ShapeFunctions.CompressImage(currentShape, shapeCollection);
            }
            return retShape;
        }

    }
}
