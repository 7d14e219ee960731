/*
 * Compresses the pictures in a Word document by swapping each Shape, InlineShape, canvas shape or
 * picture-filled background for a smaller JPEG made by the ICL library. The source image path for
 * each shape is kept in its AlternativeText. CompressImage reads that path, runs
 * ShapeCompressionContinueChecks (which throws a WRDException to skip the shape), works out a
 * target pixel size through ScaleShape or ScalePicRect, and hands everything to InsertNewImage,
 * which either keeps the original or inserts the new picture. Replacing a picture means capturing
 * its properties with GetVitals, deleting it, adding the new file and writing the properties back
 * with SetVitals. The sizing steps work on temporary duplicates or a hidden temporary document
 * that must be tidied up afterwards, and much shared state lives in CompressionConfig statics: the
 * active document, temp folder, image counter, output DPI and Word version.
 */
using System;
using System.IO;
using System.Drawing;
using System.Reflection;
using System.Collections.Specialized;
using Microsoft.Office;
using Microsoft.Office.Core;
using Word = Microsoft.Office.Interop.Word;
using System.Windows.Forms;

using JaltaTia.CommonLibrary;
using JaltaTia.ICL;

using JaltaTia.WRDCompLibrary.Globals;

using AppBase = JaltaTia.CommonLibrary.GUI.Util.AppBase;
using ClipboardWrapper = JaltaTia.CommonLibrary.LocalMachine.ClipboardWrapper;
using CEngineRecoverableExpType = JaltaTia.CommonLibrary.CompEngineUtil.CEngineRecoverableExpType;

namespace JaltaTia.WRDCompLibrary.Compression
{
    /// <summary>
    /// Methods to perform compression on Shapes/InlineShapes
    /// </summary>
    internal class ShapeFunctions
    {
        /// <summary>
        /// The code only compares this against wdSeekMainDocument. InsertShape runs its
        /// cut-and-paste repositioning only when it equals the main document, and ScaleInlineShape
        /// selects the inline shape's Range instead of the shape when it does not. Because it is
        /// static, every call sees whatever value was last assigned.
        /// </summary>
        internal static Word.WdSeekView vwCurrentLocation;

        /// <summary>
        /// Compresses Images using ICL Wrapper
        /// </summary>
        /// <param name="aShape">Office Shape or InlineShape object</param>
        /// <param name="myShapeColl">Office Shapes collection or InlineShapes collection the shape belongs to.</param>
        /// <returns>Office shape or InlineShape</returns>
        internal static Object CompressImage(Object aShape, Object myShapeColl)
        {
            // The result is either aShape itself or a newly inserted Shape/InlineShape. aShape
            // comes back when nothing was replaced, or when a picture-filled shape was refilled in
            // place. When a new object is returned, the caller must use it from then on, because
            // the old one has been deleted. A failed pre-check or a processing error leaves as a
            // WRDException, so CompressionConfig.ImageCount only advances after InsertNewImage
            // returns.
            Object myReturnShape = null;
            string strOriginalImagePath;
            ResizeInfo myResizeInfo = new ResizeInfo();
            Bitmap origImage;

            // get orginal image path
            strOriginalImagePath = GetAlternativeText(aShape);

            // determine if compression is applicable and allowed
            ShapeCompressionContinueChecks(aShape, strOriginalImagePath);

            // load original image into bitmap object
            origImage = ICL.ICL.LoadImageFromFile(strOriginalImagePath);
            // A null bitmap means the file named in the alternative text could not be loaded.
            // NewSize stays empty and only the current geometry is recorded. InsertNewImage then
            // sees the null bitmap, skips ICL and treats the source file as the result, so a
            // non-OLE shape comes back unchanged.
            if (origImage == null)        // ICL cant open image
            {
                CommonUtil.WriteCompressionMsg("\tICL - Uncompressable");
                myResizeInfo.NewSize = Size.Empty;
                // Floating shapes record left, top, width and height. Inline shapes have no
                // position of their own, so only their width and height are stored.
                if (aShape is Word.Shape)
                {
                    myResizeInfo.ShapePosition = GetShapePosition((Word.Shape)aShape);
                }
                else
                {
                    Word.InlineShape currentInlineShape = (Word.InlineShape)aShape;
                    myResizeInfo.ShapePosition.width = currentInlineShape.Width;
                    myResizeInfo.ShapePosition.height = currentInlineShape.Height;
                }
            }
            else
            {
                // Shapes whose fill is a picture are sized from the bitmap by ScalePicRect, which
                // returns only a size. All other pictures go through ScaleShape, which also
                // records position, crop rectangle and scale ratios on myResizeInfo.
                if (!IsPicRect(aShape)) // not pic rect
                {
                    CommonUtil.WriteCompressionMsg("\tScaling_Normal");
                    // The file extension is passed on so that GIF sources keep their full pixel
                    // size in the scaling methods.
                    ScaleShape(aShape, origImage, ref myResizeInfo, CommonImage.GetFileExt(strOriginalImagePath));
                }
                else
                {
                    myResizeInfo.NewSize = ScalePicRect(aShape, origImage);
                    CommonUtil.WriteCompressionMsg("\tScaling_PicRect");
                }
            }

            // output message of scaling
            CommonUtil.WriteCompressionMsg("\tScaled (" + myResizeInfo.NewSize.Width + "," + myResizeInfo.NewSize.Height + ") ");

            // new image obj and copy over all current settings
            myReturnShape = InsertNewImage(aShape, myShapeColl, origImage, strOriginalImagePath, myResizeInfo);

            // increment image count
            CompressionConfig.ImageCount++;

            // When a replacement happened, this is a different COM object from aShape; e.g. after
            // an inline picture is swapped, aShape refers to a deleted object.
            return myReturnShape;
        }

        /// <summary>
        /// Compresses Background Images using ICL Wrapper
        /// </summary>
        /// <param name="docBackground">Office Shape object that represents the background picture</param>
        /// <param name="currentDoc">Office active Document</param>
        internal static void CompressBackground(Word.Shape docBackground, Word.Document currentDoc)
        {
            // Only picture fills are handled. Any other background fill type returns without
            // touching the document or the image counter.
            if (docBackground.Fill.Type == Microsoft.Office.Core.MsoFillType.msoFillPicture)
            {
                // get orginal image path
                string strOriginalImagePath;

                // The background's alternative text is expected to hold the source image path, as
                // AddTagInfo writes it. An empty string is only reported, and the background is
                // left as it is.
                strOriginalImagePath = GetTagInfo(docBackground);

                if (strOriginalImagePath != "")
                {
                    // process Image

                    // create settings
                    ProcessArgs p = new ProcessArgs();
                    // Background settings differ from InsertNewImage: alpha is not preserved, and
                    // no crop or watermark is set. PreserveOriginalIfSmaller asks ICL to fall back
                    // to the source when the JPEG would not be smaller.
                    p.CompressionQuality = CompressionConfig.CompressionQuality;
                    p.ImageFormat = ImageFormatEnum.Jpeg;
                    p.IsLossless = false;
                    p.PreserveAlphaChannel = false;
                    p.PreserveMultiFrameImage = false;
                    p.PreserveOriginalIfSmaller = true;
                    // Size.Empty asks for no resize, so the background keeps its pixel dimensions
                    // and only the encoding changes.
                    p.Resize = Size.Empty;
                    p.ImageDPI = CompressionConfig.OutputImageDPI;

                    ResultArgs resultArgs = new ResultArgs();

                    // The output name is built from the temp folder and the current ImageCount.
                    // The counter is incremented below so the next image gets a different file
                    // name.
                    string outFileName = CommonUtil.BuildOutBackGroundString(CompressionConfig.TempFolder, ImageType.JPEG, CompressionConfig.ImageCount);
                    ICL.ICL.Process(CompressionConfig.TempFolder, strOriginalImagePath, outFileName, ref p, out resultArgs);

                    // The fill is first switched to solid and then given the compressed file,
                    // which replaces the old picture fill. When ICL reports IsOriginal, the
                    // existing fill is kept untouched.
                    if (!resultArgs.IsOriginal)
                    {
                        docBackground.Fill.Solid();
                        docBackground.Fill.UserPicture(resultArgs.OutputFilename);
                        CommonUtil.WriteCompressionMsg("\tInserting Comp");
                    }
                    else
                    {
                        CommonUtil.WriteCompressionMsg("\tLeaving Original");
                    }

                    // increment image count
                    CompressionConfig.ImageCount++;
                }
                else
                {
                    // Reached when the background has a picture fill but no stored path.
                    CommonUtil.WriteCompressionMsg("\r\nEmpty Background Tag");
                }
            }
        }

        /// <summary>
        /// Inserts New compressed image back into the document
        /// </summary>
        /// <param name="aShape">Office Shape or InlineShape object.  Original shape object from the SHAPE_COLLECTION</param>
        /// <param name="myShapeColl">Office Shapes collection or InlineShapes collection the shape belongs to.</param>
        /// <param name="origImage">Bitmap obj of the original image</param>
        /// <param name="strOriginalImage">Path to the original Image</param>
        /// <param name="myResizeInfo">Resize struct, contains Scaled size info of compressed image.</param>
        /// <returns>Office shape or InlineShape</returns>
        private static Object InsertNewImage(Object aShape, Object myShapeColl, Bitmap origImage, string strOriginalImage, ResizeInfo myResizeInfo)
        {
            // First ICL is run when there is both a bitmap and a target size. Then the method
            // decides whether the original may stay. If it may not, the shape is either refilled
            // in place (picture-filled shapes), or its properties are captured with GetVitals, the
            // picture is re-added through the method matching the collection type, and the
            // properties are restored with SetVitals. aShape itself is returned whenever nothing
            // was replaced.
            bool blImageMissing = false;
            object myReturnShape = null;
            if (origImage == null)   // only applicable to inline shps
            {
                blImageMissing = true;
            }

            // generate new compressed image object (note ICL can return orig image obj if compressed is bigger or double resized)
            ResultArgs pResultArgs = new ResultArgs();

            // ICL runs only when the bitmap loaded and scaling produced a size. A Size.Empty from
            // an abandoned scaling step (for example a full-size ratio above 350) and an
            // unreadable file both go straight to the else branch.
            if (!blImageMissing && myResizeInfo.NewSize != Size.Empty)
            {
                string outFileName;
                ProcessArgs p;
                // Output goes to a JPEG path built from the temp folder and ImageCount, so each
                // image of a run writes its own file.
                outFileName = CommonUtil.BuildOutString(CompressionConfig.TempFolder, ImageType.JPEG, CompressionConfig.ImageCount);
                // create settings
                p = new ProcessArgs();
                p.CompressionQuality = CompressionConfig.CompressionQuality;
                p.ImageFormat = ImageFormatEnum.Jpeg;
                p.IsLossless = false;
                // Unlike the background path, alpha is preserved here, and both the target size
                // and the crop rectangle from the scaling step are passed in. UnCroppedRegion
                // keeps its default when the shape was not cropped.
                p.PreserveAlphaChannel = true;
                p.PreserveMultiFrameImage = false;
                p.PreserveOriginalIfSmaller = true;
                p.Resize = myResizeInfo.NewSize;
                p.Cropping = myResizeInfo.UnCroppedRegion;
                p.ImageDPI = CompressionConfig.OutputImageDPI;

                // A watermark is requested only when the application reports a trial build.
                p.AddWatermark = AppBase.IsTrialVersion;
                // ResizeMethod is a static setting on the library and is assigned before every
                // call made here.
                ICL.ICL.ResizeMethod = 1;

                ICL.ICL.Process(CompressionConfig.TempFolder, origImage, strOriginalImage, outFileName, ref p, ref pResultArgs);

                // An error reported through ErrorException becomes a recoverable ICLFailed
                // exception that carries the source file name. No shape has been changed at this
                // point.
                if (pResultArgs.ErrorException != null)
                {
                    throw new WRDException(CEngineRecoverableExpType.ICLFailed, pResultArgs.ErrorException, "Image filename = " + strOriginalImage);
                }
            }
            else
            {
                // Without ICL, the source file stands in as the result, so the checks below see
                // IsOriginal and an output file that exists.
                pResultArgs.IsOriginal = true;
                pResultArgs.Cropped = false;
                pResultArgs.OutputFilename = strOriginalImage;
            }

            // insert new image into shape collection
            if (pResultArgs.IsOriginal && !IsOLEShape(aShape))
            {
                // The original is kept only when the result is the source and the shape is not
                // OLE. An OLE object is always rebuilt as a plain picture from OutputFilename,
                // even when that is the source file itself.
                CommonUtil.WriteCompressionMsg("\tLeaving Original");
                myReturnShape = aShape;
            }
            else
            {
                // The file is checked before anything is deleted, so a missing output leaves the
                // original shape in the document.
                if (!File.Exists(pResultArgs.OutputFilename))
                {
                    throw new WRDException(CEngineRecoverableExpType.OutputImageDoesntExist,
                        pResultArgs.OutputFilename);     // compressed file not found
                }

                string strFinalPath = pResultArgs.OutputFilename;
                // Reduction is whatever percentage ICL put in the result. On the no-ICL path it
                // keeps its default.
                CommonUtil.WriteCompressionMsg("\tInserting Comp : Ratio(" + pResultArgs.Reduction + "%)");

                // Picture-filled shapes are refilled in place. Every other picture is deleted and
                // re-added, which is why its properties must be saved first.
                if (!IsPicRect(aShape)) // not pic rect
                {
                    CommonUtil.WriteCompressionMsg("\tGetVitals");
                    object myProperties = null;
                    // WRDException passes through as it is. Any other GetVitals failure is wrapped
                    // as a GetVitals recoverable error. The old shape has not been deleted yet at
                    // this point.
                    try
                    {
                        myProperties = GetVitals(aShape, myShapeColl, pResultArgs, myResizeInfo);
                    }
                    catch (WRDException)
                    {
                        throw;
                    }
                    catch (System.Exception exp)
                    {
                        CommonUtil.WriteCompressionMsg("\tHalted - Failed to GetVitals");
                        throw new WRDException(CEngineRecoverableExpType.GetVitals, exp);
                    }

                    CommonUtil.WriteCompressionMsg("\tInserting Shape");
                    // Canvas collections are tested separately from Word.Shapes. Anything that is
                    // neither is treated as an InlineShapes collection and cast inside
                    // InsertInlineShape.
                    if (myShapeColl is Word.Shapes)
                    {
                        myReturnShape = InsertShape(aShape, myProperties, strFinalPath);
                    }
                    else if (myShapeColl is Word.CanvasShapes)
                    {
                        myReturnShape = InsertCanvasShape(aShape, myShapeColl, myProperties, strFinalPath);
                    }
                    else
                    {
                        myReturnShape = InsertInlineShape(aShape, myShapeColl, myProperties, strFinalPath);
                    }

                    CommonUtil.WriteCompressionMsg("\tSetVitals");
                    // SetVitals picks its path from the type of the new object. The property
                    // object from GetVitals must therefore match it: ShapeProperties for shapes
                    // and canvas items, InlineShapeProperties for inline shapes.
                    SetVitals(myReturnShape, myProperties);
                }
                else
                {
                    // method to insert pic rect shape
                    if (aShape is Word.Shape)
                    {
                        // Solid() followed by UserPicture replaces the picture fill with the
                        // compressed file. The shape object survives and is returned, and no
                        // properties need restoring.
                        Word.Shape oldShape = (Word.Shape)aShape;
                        oldShape.Fill.Solid();
                        oldShape.Fill.UserPicture(strFinalPath);
                    }
                    else
                    {
                        Word.InlineShape oldShape = (Word.InlineShape)aShape;
                        oldShape.Fill.Solid();
                        oldShape.Fill.UserPicture(strFinalPath);
                    }
                    myReturnShape = aShape;
                }

                CommonUtil.WriteCompressionMsg("\tInserted ");
            }

            return myReturnShape;
        }

        /// <summary>
        /// Inserts New Shape into collection
        /// Then moves to correct Page - For Word 2007 Compatibility
        /// In Word 2007 Shapes are placed based only upon where the CURSOR is, not based upon the objects actual position
        /// This method selects a range from the objects position, cuts it and then pastes it
        /// This then places the object in the proper place.
        /// </summary>
        /// <param name="aShape">Office Shape object.  Original shape object from the SHAPE_COLLECTION</param>
        /// <param name="myProp">ShapeProperties struct, plugin proprietary class that contains a lot of settings of an Office.Shape object</param>
        /// <param name="strFinalPath">String Path to the new compressed image</param>
        /// <returns>Office Shape</returns>
        private static Object InsertShape(Object aShape, Object myProp, string strFinalPath)
        {
            // First the old shape's formatting is captured with PickUp and the shape is deleted.
            // The compressed file is then added at the recorded position, anchored to the old
            // anchor range. In the main story on Word 2007 or later, the new picture is also cut,
            // pasted back and given its recorded size and position again.
            Word.Shape oldShape = (Word.Shape)aShape;
            // The new picture is added to the active document's Shapes collection, not to a
            // collection passed in by the caller.
            Word.Shapes oldCollection = ((Word._Application)oldShape.Application).ActiveDocument.Shapes;
            ShapeProperties currentSettings = (ShapeProperties)myProp;

            // default params
            object linkToFile = false;
            // The picture is embedded rather than linked. It is placed with the left, top, width
            // and height captured before compression, which GetVitals took from ResizeInfo.
            object saveWithDocument = true;
            object left = currentSettings.PosInfo.leftPos;
            object top = currentSettings.PosInfo.topPos;
            object width = currentSettings.PosInfo.width;
            object height = currentSettings.PosInfo.height;
            // The anchor range must be read before Delete, because the old shape cannot be queried
            // afterwards.
            object anchorRange = oldShape.Anchor;

            object shpSelected = true;
            oldShape.Select(ref shpSelected);
            // PickUp copies the shape's formatting so that Apply below can put it on the
            // replacement. A failure here becomes FailedToPickUpShapeAtributes before anything has
            // been deleted.
            try { oldShape.PickUp(); }
            catch { throw new WRDException(WRDRecoverableExpType.FailedToPickUpShapeAtributes); }
            // From here on, the original exists only as the saved formatting, the saved properties
            // and the anchor range.
            oldShape.Delete();
            Word.Shape newShape;
            newShape = oldCollection.AddPicture(strFinalPath, ref linkToFile, ref saveWithDocument, ref left, ref top, ref width, ref height, ref anchorRange);
            // The cut-and-paste step runs only for Word 2007 and later, and only while
            // vwCurrentLocation is the main document. Headers and other stories keep the shape
            // where AddPicture placed it.
            if (CompressionConfig.fltWRDVersionNumber >= WRDCompInterface.WORD_2007_VERSION && vwCurrentLocation == Word.WdSeekView.wdSeekMainDocument)
            {
                try
                {
                    newShape.Select(ref shpSelected);

                    // The shape count before Cut is compared with the count after it. Only when
                    // exactly one shape left the collection is the clipboard content taken to be
                    // the new picture and pasted back.
                    int lngCount = oldCollection.Count;
                    // The wrapper captures the user's clipboard before Cut, and SetData puts it
                    // back afterwards, so the cut does not replace what the user had copied.
                    ClipboardWrapper clip = new ClipboardWrapper();
                    clip.GetData();
                    CompressionConfig.wrdApp.Selection.Cut();
                    if (oldCollection.Count == lngCount - 1)
                    {
                        CompressionConfig.wrdApp.Selection.Paste();
                        object index = 1;
                        // After Paste, the selection holds the pasted picture. Its first item
                        // becomes the returned shape, and the saved boxed floats are unboxed to
                        // restore the recorded position and size.
                        newShape = CompressionConfig.wrdApp.Selection.ShapeRange.Item(ref index);
                        newShape.Left = (float)left;
                        newShape.Top = (float)top;
                        newShape.Width = (float)width;
                        newShape.Height = (float)height;

                    }
                    // The clipboard is restored whether or not the count check allowed the paste.
                    clip.SetData();
                }
                catch (System.Exception exp)
                {
                    // Any failure during select, cut, paste or resize is reported as
                    // FailedToCutAndPasteShape, with the inner exception attached.
                    throw new WRDException(WRDRecoverableExpType.FailedToCutAndPasteShape, exp);
                }
            }
            // Apply copies the formatting captured by PickUp onto whichever shape is returned: the
            // pasted one or the one from AddPicture.
            if (newShape != null) { newShape.Apply(); }
            // The undo list is cleared once the swap is done, so none of these steps remain on it.
            CompressionConfig.wrdActiveDocument.UndoClear();
            return newShape;
        }

        /// <summary>
        /// Inserts New InlineShape into collection
        /// </summary>
        /// <param name="aShape">Office InlineShape object.  Original InlineShape object from the INLINESHAPE_COLLECTION</param>
        /// <param name="myProp">ShapeProperties struct, plugin proprietary class that contains a lot of settings of an Office.InlineShape object</param>
        /// <param name="strFinalPath">String Path to the new compressed image</param>
        /// <returns>Office InlineShape</returns>
        private static Object InsertInlineShape(Object aShape, Object myShapeColl, Object myProp, string strFinalPath)
        {
            // The inline picture is removed and a new one is embedded at the same place in the
            // text. Its size and other properties are restored afterwards by SetInlineShapeVitals.
            Word.InlineShape oldShape = (Word.InlineShape)aShape;
            // The range is captured before Delete so the replacement can be added at the same text
            // position.
            Word.Range r = oldShape.Range;
            Word.InlineShapes oldCollection = (Word.InlineShapes)myShapeColl;

            oldShape.Select();
            oldShape.Delete();
            oldShape = null;

            // default params
            object linkToFile = false;
            object saveWithDocument = true;
            object anchor = r;

            // AddPicture with the saved range as anchor returns the new InlineShape, which becomes
            // the method's result.
            return oldCollection.AddPicture(strFinalPath, ref linkToFile, ref saveWithDocument, ref anchor);
        }

        /// <summary>
        /// Inserts New Shape into a Canvas Shape Collection
        /// </summary>
        /// <param name="aShape">Office Shape object.  Original shape object from the CANVAS_SHAPE_COLLECTION</param>
        /// <param name="myProp">ShapeProperties struct, plugin proprietary class that contains a lot of settings of an Office.Shape object</param>
        /// <param name="strFinalPath">String Path to the new compressed image</param>
        /// <returns>Office Shape</returns>
        private static Object InsertCanvasShape(Object aShape, Object myShapeColl, Object myProp, string strFinalPath)
        {
            // Inside a drawing canvas, the new picture goes straight into the CanvasShapes
            // collection at the recorded position and size. There is no PickUp/Apply or
            // cut-and-paste step on this path.
            Word.Shape oldShape = (Word.Shape)aShape;
            Word.CanvasShapes oldCollection = (Word.CanvasShapes)myShapeColl;

            // remove old shape
            oldShape.Delete();
            oldShape = null;

            // insert new image into shape collection
            ShapeProperties currentSettings = (ShapeProperties)myProp;

            // default params
            object linkToFile = false;
            object saveWithDocument = true;
            object left = currentSettings.PosInfo.leftPos;
            object top = currentSettings.PosInfo.topPos;
            object width = currentSettings.PosInfo.width;
            object height = currentSettings.PosInfo.height;

            // Negative left or top values are raised to 0; e.g. a recorded left of -12.5 places
            // the picture at left 0 and keeps the recorded top.
            if ((float)left < 0)
            {
                left = 0;
            }
            if ((float)top < 0)
            {
                top = 0;
            }
            // Unlike the top-level path, no anchor range is passed, because the canvas supplies
            // the placement.
            return oldCollection.AddPicture(strFinalPath, ref linkToFile, ref saveWithDocument, ref left, ref top, ref width, ref height);
        }

        /// <summary>
        /// General Method to pass on an Image Shape (Shape or InlineShape) to its proper master sizing method
        /// </summary>
        /// <param name="aShape">Office Shape or InlineShape object</param>
        /// <param name="myResizeInfo">ResizeInfo struct <b>PASSED BY REF</b></param>
        /// <param name="myImageType">ImageType of the orginal file, so GIF's can be scaled better.</param>
        private static void ScaleShape(Object aShape, System.Drawing.Image origImage, ref ResizeInfo myResizeInfo, ImageType myImageType)
        {
            // Dispatch is by runtime type: anything that is not a Word.Shape is cast to
            // Word.InlineShape.
            if (aShape is Word.Shape)
            {
                Word.Shape shapeToScale = (Word.Shape)aShape;
                ScaleStandardShape(shapeToScale, origImage, ref myResizeInfo, myImageType);
            }
            else
            {
                Word.InlineShape shapeToScale = (Word.InlineShape)aShape;
                ScaleInlineShape(shapeToScale, origImage, ref myResizeInfo, myImageType);
            }
        }

        /// <summary>
        /// Scales down <I>Standard shape</I> images for better compressoin ratios
        /// </summary>
        /// <param name="aShapeToScale">Office Shape object</param>
        /// <param name="myResizeInfo">ResizeInfo struct <b>PASSED BY REF</b></param>
        /// <param name="myImageType">ImageType of the orginal file, so GIF's can be scaled better.</param>
        private static void ScaleStandardShape(Word.Shape aShapeToScale, System.Drawing.Image origImage, ref ResizeInfo myResizeInfo, ImageType myImageType)
        {
            // The method works on a duplicate so that the scaling steps do not resize the
            // original. Cropping is removed from the duplicate, and the duplicate is scaled to 10%
            // of its original size, so width × 10 gives the picture's full size in points. Points
            // are converted to pixels at the image's DPI, and the compression level's threshold
            // decides whether to shrink toward the displayed size or keep full size. NewSize is
            // Size.Empty whenever sizing is abandoned.
            CompressionConfig.wrdActiveDocument.UndoClear();
            // Nulling the temp scaling document makes TidyUpShapeScaling delete the duplicate
            // rather than close a document.
            CompressionConfig.wrdTempDocumentShapeScale = null;

            // flag resizeInfo as non-empty
            myResizeInfo.IsEmpty = false;

            // get current pos info
            myResizeInfo.ShapePosition = GetShapePosition(aShapeToScale);

            // is shape cropped
            bool blIsCropped = IsCropped(aShapeToScale);
            // Stays at zero crops when the shape is not cropped, and is only read in the cropped
            // branch.
            PictureFormatProperties currentCroppedData = new PictureFormatProperties();

            // if cropped get data
            Word.Shape shapeToScale = null;
            if (blIsCropped)
            {
                // Negative crop values are set to 0 on the original shape in the document before
                // it is duplicated. Both the duplicate and the saved crop values therefore carry
                // only non-negative crops.
                ChangeShapeDimIfNegCrop(aShapeToScale);
                shapeToScale = DuplicateStandardShape(aShapeToScale);
                currentCroppedData = GetCroppedData(shapeToScale.PictureFormat);
                // Crop values are read from the duplicate and then removed from it, so the 10%
                // scaling below measures the whole uncropped picture.
                ClearCroppedData(shapeToScale.PictureFormat);
            }
            else
            {
                shapeToScale = DuplicateStandardShape(aShapeToScale);
            }

            try
            {
                // A failing UndoClear at this point is ignored.
                CompressionConfig.wrdActiveDocument.UndoClear();
            }
            catch
            {
            }

            // get full size (pixel and point size)
            int origDPI = (int)origImage.HorizontalResolution;
            // Displayed width and height in points, as GetShapePosition captured them before any
            // change was made.
            float currentShapeWidth = myResizeInfo.ShapePosition.width;     // points
            float currentShapeHeight = myResizeInfo.ShapePosition.height;   // points

            // The aspect lock is released on the duplicate only, so height and width can each be
            // scaled independently.
            if (shapeToScale.LockAspectRatio != Microsoft.Office.Core.MsoTriState.msoFalse)
            {
                shapeToScale.LockAspectRatio = Microsoft.Office.Core.MsoTriState.msoFalse;
            }
            CommonUtil.WriteCompressionMsg("\tScaleWidth/Height...");
            try
            {
                // With RelativeToOriginalSize set to msoTrue, 0.1 scales relative to the picture's
                // original size rather than its current size. E.g. a picture whose original size
                // is 720 × 540 pt becomes 72 × 54 pt, whatever it is currently displayed at.
                shapeToScale.ScaleHeight(0.1f, Microsoft.Office.Core.MsoTriState.msoTrue, Microsoft.Office.Core.MsoScaleFrom.msoScaleFromTopLeft);
                shapeToScale.ScaleWidth(0.1f, Microsoft.Office.Core.MsoTriState.msoTrue, Microsoft.Office.Core.MsoScaleFrom.msoScaleFromTopLeft);
            }
            catch
            {
                // If Word refuses to scale, no size is produced and the duplicate is removed
                // before returning, so the picture is kept uncompressed.
                CommonUtil.WriteCompressionMsg("\tHalted - Scaling failed, invalid Full Size");
                myResizeInfo.NewSize = Size.Empty;
                TidyUpShapeScaling(shapeToScale);
                return;
            }
            CommonUtil.WriteCompressionMsg("\tScaled...");

            // A failed UndoClear right after scaling is treated as fatal and raised as
            // CantDisplayOrPrintPictureMsgBoxOccured.
            try { CompressionConfig.wrdActiveDocument.UndoClear(); }
            catch { throw new WRDException(WRDFatalExpType.CantDisplayOrPrintPictureMsgBoxOccured); }

            // get full size1 (pixel and point size)
            float fullSizeWidth = shapeToScale.Width * 10;        // points
            // Multiplying by 10 turns the 10% size back into the full size in points; e.g. 72 pt
            // after scaling means 720 pt at 100%.
            float fullSizeHeight = shapeToScale.Height * 10;      // points

            // decide if will be scaled, based on current compression level wire
            float widthRatio = (float)Math.Round(currentShapeWidth / fullSizeWidth, 2);
            float heightRatio = (float)Math.Round(currentShapeHeight / fullSizeHeight, 2);
            // If the displayed-to-full ratio is above 350 on either axis, the measured full size
            // is rejected. The shape is left as it is, NewSize stays empty, and the duplicate is
            // removed.
            if (widthRatio > 350 || heightRatio > 350)
            {
                CommonUtil.WriteCompressionMsg("\tHalted - Scaling failed, invalid Full Size");
                myResizeInfo.NewSize = Size.Empty;
                TidyUpShapeScaling(shapeToScale);
                return;
            }

            // The points-to-pixels factor for both axes. Example: 96 dpi
            // / 72 = 1.333, so 720 pt becomes 960 px.
            float dpiConst = origDPI / 72f;
            // Full size in pixels at the image's own horizontal resolution, used for both axes.
            float transformedWidth = fullSizeWidth * dpiConst;
            float transformedHeight = fullSizeHeight * dpiConst;

            // The ratios are recomputed against the pixel size; e.g. a shape displayed 300 pt wide
            // over a 960 px full width gives round(300 / 960, 2) = 0.31.
            widthRatio = (float)Math.Round(currentShapeWidth / transformedWidth, 2);
            heightRatio = (float)Math.Round(currentShapeHeight / transformedHeight, 2);
            float newShapeWidth = 0f;
            float newShapeHeight = 0f;
            // reductionConst is the inverse of the threshold; e.g. the Normal level's 0.60 gives
            // about 1.667.
            float levelThreshold = GetScalingThreshold(CompressionConfig.CompressionLevel);
            float reductionConst = 1 / levelThreshold;

            // set new size
            if (widthRatio < levelThreshold && heightRatio < levelThreshold)
            {
                // The picture is reduced only when both ratios are under the threshold. The target
                // is then the displayed size times reductionConst; e.g. 300 × 1.667 = 500 px wide.
                newShapeWidth = currentShapeWidth * reductionConst;
                newShapeHeight = currentShapeHeight * reductionConst;
            }
            else
            {
                // Otherwise the full pixel size is requested, so ICL only re-encodes without
                // shrinking.
                newShapeWidth = transformedWidth;
                newShapeHeight = transformedHeight;
            }

            // GIF sources always request the full pixel size, overriding both branches above.
            if (myImageType == ImageType.GIF)
            {
                newShapeWidth = transformedWidth;
                newShapeHeight = transformedHeight;
            }


            // check if cropped
            if (blIsCropped)
            {
                CommonUtil.WriteCompressionMsg("\tCropping");

                // get cropped picture format
                float resizeRatioWidth = newShapeWidth / transformedWidth;
                // Each crop is converted from points to pixels with dpiConst, then scaled by the
                // ratio between the target size and the full size.
                float resizeRatioHeight = newShapeHeight / transformedHeight;
                // Example: CropLeft of 36 pt at 96 dpi is 48 px at full size. With a 500 px target
                // over a 960 px full width (ratio about 0.52), the left offset becomes round(48 ×
                // 0.52) = 25 px.
                int imgCropLeft = (int)Math.Round(currentCroppedData.CropLeft * dpiConst * resizeRatioWidth);
                int imgCropTop = (int)Math.Round(currentCroppedData.CropTop * dpiConst * resizeRatioHeight);
                // The kept width is the full pixel width minus the left and right crops, scaled by
                // the same ratio; e.g. (960 − (48 + 48)) × 500 / 960 = 450 px.
                int imgCropWidth = (int)Math.Round((transformedWidth - (currentCroppedData.CropLeft * dpiConst + currentCroppedData.CropRight * dpiConst)) * resizeRatioWidth);
                int imgCropHeight = (int)Math.Round((transformedHeight - (currentCroppedData.CropTop * dpiConst + currentCroppedData.CropBottom * dpiConst)) * resizeRatioHeight);

                // The rectangle is in pixels of the resized image. InsertNewImage passes it to ICL
                // as Cropping.
                myResizeInfo.UnCroppedRegion = new Rectangle(imgCropLeft, imgCropTop, imgCropWidth, imgCropHeight);

            }
            // Sizes are rounded to whole pixels before the int conversion; e.g. 499.6 becomes 500
            // rather than 499.
            newShapeWidth = (float)Math.Round(newShapeWidth, 0);
            newShapeHeight = (float)Math.Round(newShapeHeight, 0);
            myResizeInfo.NewSize = new Size((int)newShapeWidth, (int)newShapeHeight);

            // The duplicate is removed on the normal path too. The original keeps its size; only
            // negative crops on it were zeroed earlier.
            TidyUpShapeScaling(shapeToScale);
        }

        /// <summary>
        /// Duplicates the standard shape
        /// </summary>
        /// <param name="aShapeToDuplicate">Standard Shape to duplicate</param>
        /// <returns>Standard Shape</returns>
        private static Word.Shape DuplicateStandardShape(Word.Shape aShapeToDuplicate)
        {
            // The original is selected and duplicated, the document is repaginated, and the copy
            // is selected. The copy is what ScaleStandardShape resizes, and the caller must remove
            // it through TidyUpShapeScaling.
            object shpSelected = true;
            aShapeToDuplicate.Select(ref shpSelected);
            Word.Shape shapeToScale = aShapeToDuplicate.Duplicate();
            CompressionConfig.wrdActiveDocument.Repaginate();
            CommonUtil.WriteCompressionMsg("\tDuplicated");
            shapeToScale.Select(ref shpSelected);
            // Clearing the undo list leaves no undo entry for the duplicate.
            CompressionConfig.wrdActiveDocument.UndoClear();
            return shapeToScale;
        }

        /// <summary>
        /// Method to Cleanup Shape Scaling...Deletes - or -
        /// Closes Temp file created
        /// </summary>
        /// <param name="aShape">Standard Shape to close/delete</param>
        private static void TidyUpShapeScaling(Word.Shape aShape)
        {
            // On the path through ScaleStandardShape, which nulls wrdTempDocumentShapeScale first,
            // the duplicate shape is deleted. If a scaling document is open instead, that document
            // is closed without saving, the field is reset, and the shape is not deleted.
            CommonUtil.WriteCompressionMsg("\tTidying Up...");
            if (CompressionConfig.wrdTempDocumentShapeScale == null)
            {
                aShape.Delete();
            }
            else
            {  //close scaling document if in memory
                object saveOption = Word.WdSaveOptions.wdDoNotSaveChanges;
                object OriginalFormat = null;
                object RouteDocument = null;
                CompressionConfig.wrdTempDocumentShapeScale.Close(ref saveOption, ref OriginalFormat, ref RouteDocument);
                CompressionConfig.wrdTempDocumentShapeScale = null;
            }

            CompressionConfig.wrdActiveDocument.UndoClear();
        }

        /// <summary>
        /// Scales down <I>Inline shape</I> images for better compression ratios
        /// </summary>
        /// <param name="aShapeToScale">Office InlineShape object</param>
        /// <param name="myResizeInfo">ResizeInfo struct <b>PASSED BY REF</b></param>
        /// <param name="myImageType">ImageType of the orginal file, so GIF's can be scaled better.</param>
        private static void ScaleInlineShape(Word.InlineShape aShapeToScale, System.Drawing.Image origImage, ref ResizeInfo myResizeInfo, ImageType myImageType)
        {
            // flag resizeInfo as non-empty
            myResizeInfo.IsEmpty = false;


            // get current pos info
            if (vwCurrentLocation != Word.WdSeekView.wdSeekMainDocument)
            {
                // Outside the main document the Range is selected; in the main document the shape
                // itself is selected. Copy below then acts on that selection.
                aShapeToScale.Range.Select();
            }
            else
            {
                aShapeToScale.Select();
            }
            // The inline picture is copied into a new hidden document, saved in the temp folder,
            // where its crop is removed and its full size is found. The full size comes either
            // from ScaleWidth/ScaleHeight, or, when Word reports 0 for those, from setting 10%
            // through the Format Picture dialog. The same threshold rule as ScaleStandardShape
            // then applies. Every exit after the temp document exists goes through
            // TidyUpInlineScaling.
            myResizeInfo.ShapePosition.width = aShapeToScale.Width;
            myResizeInfo.ShapePosition.height = aShapeToScale.Height;


            // Copy Shape and Paste into new doc
            ClipboardWrapper clip = new ClipboardWrapper();
            // The user's clipboard is saved first, because Copy and Paste go through it. SetData
            // puts it back right after the paste.
            clip.GetData();
            ((Word._Application)aShapeToScale.Application).Selection.Copy();
            // By position, these arguments are Template, NewTemplate, DocumentType and Visible, so
            // a blank document is opened hidden.
            object Missing = Type.Missing;
            object visible = false;
            object docType = Word.WdNewDocumentType.wdNewBlankDocument;
            object useTemp = false;
            // The new document is kept in a shared static field, which TidyUpInlineScaling closes
            // and nulls.
            CompressionConfig.wrdTempInlineScaleDoc = ((Word._Application)aShapeToScale.Application).Documents.Add(ref Missing, ref visible, ref docType, ref useTemp);
            CompressionConfig.wrdTempInlineScaleDoc.Content.Paste();
            CompressionConfig.wrdTempInlineScaleDoc.UndoClear();
            clip.SetData();  // reset to saved clipboard data
            // The temp document's window is switched to Print view at 100% zoom before any
            // measuring.
            CompressionConfig.wrdTempInlineScaleDoc.ActiveWindow.View.Type = Word.WdViewType.wdPrintView;
            CompressionConfig.wrdTempInlineScaleDoc.ActiveWindow.View.Zoom.Percentage = 100;

            // save new doc
            object fileName = CompressionConfig.TempFolder + @"\InlineScaleTempDoc.doc";
            // The temp document is saved in Word document format as a fixed file name inside the
            // temp folder.
            object OriginalFormat = Word.WdSaveFormat.wdFormatDocument;
            object Nothing = System.Type.Missing;
            CompressionConfig.wrdTempInlineScaleDoc.SaveAs(ref fileName, ref OriginalFormat, ref Nothing, ref Nothing, ref Nothing, ref Nothing, ref Nothing, ref Nothing, ref Nothing, ref Nothing, ref Nothing, ref Nothing, ref Nothing, ref Nothing, ref Nothing, ref Nothing);

            // The pasted picture is taken to be the first inline shape of the temp document.
            Word.InlineShape newShape = CompressionConfig.wrdTempInlineScaleDoc.InlineShapes.Item(1);
            // The copy is resized to the displayed size in points, so the measurements below start
            // from the same size as the original.
            newShape.Width = myResizeInfo.ShapePosition.width;     // points
            newShape.Height = myResizeInfo.ShapePosition.height;   // points

            // get cropped values to save
            bool blIsCropped = IsCropped(newShape);
            PictureFormatProperties currentCroppedData = new PictureFormatProperties();
            PictureFormatProperties currentCroppedDataLimited = new PictureFormatProperties();
            // For a cropped copy, negative crops are zeroed and the crop values are saved. When
            // Word reports ScaleWidth or ScaleHeight as 0, the visible crop is also read from the
            // Format Picture dialog, for use if the full size later comes from the dialog.
            if (blIsCropped)
            {
                // sort/remove any negative crop info
                ChangeShapeDimIfNegCrop(newShape);

                // sync API cropped to viable info
                if (newShape.ScaleWidth == 0 || newShape.ScaleHeight == 0)
                {
                    currentCroppedDataLimited = GetLimitedCropData(newShape);
                }
                // API crop values are read after negative ones were zeroed. They are then cleared
                // from the copy so its full size can be measured.
                currentCroppedData = GetCroppedData(newShape.PictureFormat);

                // remove any cropping from picture format of shape
                ClearCroppedData(newShape.PictureFormat);
            }

            // use DPI ratio to calculate full size

            float origDPI = origImage.HorizontalResolution;
            float fullPointSize = 72f;
            float currentShapeWidth = newShape.Width;     // points
            float currentShapeHeight = newShape.Height;   // points
            // Points-to-pixels factor at the image's own resolution; e.g. 300 dpi / 72 ≈ 4.167.
            float dpiConst = origDPI / fullPointSize;


            // find sizing percentage ratio of responsible for shape
            newShape.LockAspectRatio = Microsoft.Office.Core.MsoTriState.msoTrue;
            float origShapeWidth = 0f;
            float origShapeHeight = 0f;
            // Set only when the dialog's 10% scaling really took effect. It selects which crop
            // values are used further down.
            bool blScaledViaCMDReqd = false;
            Word.Dialog dlg;
            try
            {
                // A zero scale percentage means the API gives no ratio to the original size, so
                // the size has to be found another way.
                if (newShape.ScaleWidth == 0 || newShape.ScaleHeight == 0)
                {
                    try
                    {
                        // On Word 2007 and later, a saved crop outside ±1584 makes this throw. The
                        // inner catch then takes the full size from the bitmap instead of the
                        // dialog.
                        if (!IsCropData2007Compatible(currentCroppedData))
                        {
                            throw new Exception("Cant use dialogs");
                        }

                        newShape.Select();
                        dlg = ((Word._Application)newShape.Application).Dialogs.Item(Word.WdWordDialog.wdDialogFormatPicture);
                        dlg.Update();
                        // ScaleX and ScaleY are set by name as strings through late binding.
                        // Execute then applies them to the selected copy.
                        ShapeFunctions.SetPropertyFromDialog(dlg, "ScaleX", "10%");
                        ShapeFunctions.SetPropertyFromDialog(dlg, "ScaleY", "10%");
                        dlg.Execute();
                        // If the copy really shrank below 90% of the displayed width, the dialog
                        // worked and width × 10 is the full size in points. E.g. with 540 pt
                        // displayed, the copy must fall below 486 pt; a measured 45 pt gives 450
                        // pt.
                        if (newShape.Width < (myResizeInfo.ShapePosition.width * 0.9f))
                        {
                            origShapeWidth = newShape.Width * 10;
                            origShapeHeight = newShape.Height * 10;
                            blScaledViaCMDReqd = true;
                        }
                        else
                        {
                            // Otherwise the bitmap's pixel size divided by dpiConst gives points;
                            // e.g. 1200 px at 300 dpi is 1200 / 4.167 = 288 pt.
                            origShapeWidth = origImage.Width / dpiConst;
                            origShapeHeight = origImage.Height / dpiConst;
                        }
                    }
                    catch
                    {
                        // Any failure in the dialog route, including the deliberate throw above,
                        // falls back to the bitmap size.
                        origShapeWidth = origImage.Width / dpiConst;
                        origShapeHeight = origImage.Height / dpiConst;
                    }
                }
                else
                {
                    // From the API, full size = displayed size × 100 / percent; e.g. 150 pt at
                    // ScaleWidth 50 gives 300 pt.
                    origShapeWidth = (newShape.Width * 100) / newShape.ScaleWidth;
                    origShapeHeight = (newShape.Height * 100) / newShape.ScaleHeight;
                }
            }
            catch (Exception)
            {
                // Any other failure leaves NewSize empty and removes the temp document, so the
                // picture is kept uncompressed.
                myResizeInfo.NewSize = Size.Empty;
                TidyUpInlineScaling(newShape);
                return;
            }

            // check the full size is plausible
            float widthRatio = (float)Math.Round(currentShapeWidth / origShapeWidth, 2);
            float heightRatio = (float)Math.Round(currentShapeHeight / origShapeHeight, 2);
            // Same plausibility limit as for floating shapes: above 350 on either axis, sizing is
            // abandoned.
            if (widthRatio > 350 || heightRatio > 350)
            {
                CommonUtil.WriteCompressionMsg("\tInvalid Full Size");
                myResizeInfo.NewSize = Size.Empty;
                TidyUpInlineScaling(newShape);
                return;
            }

            // transform to orig dpi
            origShapeWidth = origShapeWidth * dpiConst;
            // From here on the full size is in pixels; e.g. 288 pt × 4.167 = 1200 px.
            origShapeHeight = origShapeHeight * dpiConst;

            // decide if will be scaled, based on current compression level

            // check percentages and settings levels
            widthRatio = (float)Math.Round(currentShapeWidth / origShapeWidth, 2);
            // Displayed points are compared with full pixels, and the same threshold test as for
            // floating shapes decides the target.
            heightRatio = (float)Math.Round(currentShapeHeight / origShapeHeight, 2);
            float newShapeWidth = 0f;
            float newShapeHeight = 0f;
            float levelThreshold = GetScalingThreshold(CompressionConfig.CompressionLevel);
            float reductionConst = 1 / levelThreshold;

            // set new size
            if (widthRatio < levelThreshold && heightRatio < levelThreshold)
            {
                // Shrinks to the displayed size times reductionConst; e.g. 200 pt at the Medium
                // level (0.75) gives 200 × 1.333 ≈ 267 px.
                newShapeWidth = currentShapeWidth * reductionConst;
                newShapeHeight = currentShapeHeight * reductionConst;

            }
            else
            {
                newShapeWidth = origShapeWidth;
                newShapeHeight = origShapeHeight;
            }

            if (myImageType == ImageType.GIF)
            {
                // GIF sources always keep the full pixel size, regardless of the branch above.
                newShapeWidth = origShapeWidth;
                newShapeHeight = origShapeHeight;
            }

            // handle any cropping of the shape
            if (blIsCropped)
            {
                CommonUtil.WriteCompressionMsg("\tCropping");

                PictureFormatProperties croppingUsed = new PictureFormatProperties();
                // Below Word 2007, when the derived full size differs from the bitmap by more than
                // 5%, crop values are read from the original shape's Format Picture dialog.
                // Otherwise the saved API values are used, or the dialog values from the copy when
                // the dialog route set the size.
                if (IsInlineDimLimited(origShapeWidth, origShapeHeight, origImage) && CompressionConfig.fltWRDVersionNumber < WRDCompInterface.WORD_2007_VERSION)
                {
                    CommonUtil.WriteCompressionMsg("\tLimited");
                    // This selects aShapeToScale in the source document in order to read its
                    // dialog, so the selection moves away from the temp document.
                    croppingUsed = GetLimitedCropData(aShapeToScale);
                }
                else
                {
                    CommonUtil.WriteCompressionMsg("\tAPIValues");
                    if (blScaledViaCMDReqd)
                    {
                        croppingUsed = currentCroppedDataLimited;
                    }
                    else
                    {
                        croppingUsed = currentCroppedData;
                    }
                }

                // get cropped picture format
                float widthScaleRatio = newShapeWidth / origShapeWidth;
                float heightScaleRatio = newShapeHeight / origShapeHeight;
                // Crop conversion matches ScaleStandardShape: points × dpiConst gives pixels,
                // which are then scaled by the target-to-full ratio. E.g. 12 pt at 300 dpi is 50
                // px, and at a ratio of 0.5 it becomes 25 px.
                int imgCropLeft = (int)Math.Round(croppingUsed.CropLeft * dpiConst * widthScaleRatio);
                int imgCropTop = (int)Math.Round(croppingUsed.CropTop * dpiConst * heightScaleRatio);
                // The kept width is the full pixel width minus both side crops, scaled; e.g. (1200
                // − (50 + 50)) × 0.5 = 550 px.
                int imgCropWidth = (int)Math.Round((origShapeWidth - (croppingUsed.CropLeft * dpiConst + croppingUsed.CropRight * dpiConst)) * widthScaleRatio);
                int imgCropHeight = (int)Math.Round((origShapeHeight - (croppingUsed.CropTop * dpiConst + croppingUsed.CropBottom * dpiConst)) * heightScaleRatio);

                myResizeInfo.UnCroppedRegion = new Rectangle(imgCropLeft, imgCropTop, imgCropWidth, imgCropHeight);
                // The ratios and the source DPI are stored so that ClearCroppedData can rescale
                // negative crops when properties are restored after compression.
                myResizeInfo.fltHeightScaleRatio = heightScaleRatio;
                myResizeInfo.fltWidthScaleRatio = widthScaleRatio;
                myResizeInfo.fltOriginalImageDPI = origDPI;
            }

            newShapeWidth = (float)Math.Round(newShapeWidth, 0);
            newShapeHeight = (float)Math.Round(newShapeHeight, 0);

            // Rounded to whole pixels, then truncated to int.
            myResizeInfo.NewSize = new Size((int)newShapeWidth, (int)newShapeHeight);
            // The copy and the temp document are discarded on the normal path as well.
            TidyUpInlineScaling(newShape);
        }

        /// <summary>
        /// Cleanup Method to remove intermediare ScalingDoc.
        /// </summary>
        /// <param name="myScaledShape">InlineShape obj of the scaled doc possition</param>
        private static void TidyUpInlineScaling(Word.InlineShape myScaledShape)
        {
            // Deletes the copied picture, closes the temp document without saving, and nulls the
            // shared field. wrdTempInlineScaleDoc must still be open when this is called.
            myScaledShape.Delete();
            object saveOption = Word.WdSaveOptions.wdDoNotSaveChanges;
            object OriginalFormat = null;
            object RouteDocument = null;
            CompressionConfig.wrdTempInlineScaleDoc.Close(ref saveOption, ref OriginalFormat, ref RouteDocument);
            CompressionConfig.wrdTempInlineScaleDoc = null;
        }

        /// <summary>
        /// Method to determine whether the calculated size of an InlineShape differs from the image stored on disk
        /// </summary>
        /// <param name="calcImageWindowsWidth">Calculated width of the image</param>
        /// <param name="calcImageWindowsHeight">Calculated height of the image</param>
        /// <param name="origImage">The current InlineShapes image that is stored on disk</param>
        /// <returns></returns>
        private static bool IsInlineDimLimited(float calcImageWindowsWidth, float calcImageWindowsHeight, System.Drawing.Image origImage)
        {
            // A 5% band of the bitmap's pixel size is allowed on each side. E.g. for a 1000 × 800
            // px image, widths from 950 to 1050 and heights from 760 to 840 count as matching, and
            // anything outside returns true.
            float padding = 0.05f;
            float paddingWidth = origImage.Width * padding;
            float paddingHeight = origImage.Height * padding;
            // The comparisons are strict, so a value exactly on a band edge (1050 in the example)
            // still counts as matching.
            if (calcImageWindowsWidth > (origImage.Width + paddingWidth) || calcImageWindowsWidth < (origImage.Width - paddingWidth))
            {
                return true;
            }
            if (calcImageWindowsHeight > (origImage.Height + paddingHeight) || calcImageWindowsHeight < (origImage.Height - paddingHeight))
            {
                return true;
            }

            return false;
        }


        /// <summary>
        /// Method to retrieve the visible cropped area of the inline shape (where < 0 cropping hides cropped image)
        /// At this stage.  obj is currently in full size+ zoom of scaledShapeDoc
        /// </summary>
        /// <param name="aShape">InlineShape object representing the inline isnerted in ScalingtempDoc</param>
        /// <returns>PictureFormatProperties struct of the visible crop amount of the inlineshap</returns>
        private static PictureFormatProperties GetLimitedCropData(Word.InlineShape aShape)
        {
            // Returns the crop amounts shown in Word's Format Picture dialog for the selected
            // shape, rather than the PictureFormat values. The dialog is refreshed from the
            // selection first.
            PictureFormatProperties visiblePictureFormat = new PictureFormatProperties();
            aShape.Select();
            Word.Dialog dlg = ((Word._Application)aShape.Application).Dialogs.Item(Word.WdWordDialog.wdDialogFormatPicture);
            dlg.Update();

            // Each value is fetched by name through GetPropertyFromDialog and arrives as text with
            // a unit, which ExtractDimensionsFromObject strips.
            visiblePictureFormat.CropBottom = ExtractDimensionsFromObject(ShapeFunctions.GetPropertyFromDialog(dlg, "CropBottom"));
            visiblePictureFormat.CropTop = ExtractDimensionsFromObject(ShapeFunctions.GetPropertyFromDialog(dlg, "CropTop"));
            visiblePictureFormat.CropRight = ExtractDimensionsFromObject(ShapeFunctions.GetPropertyFromDialog(dlg, "CropRight"));
            visiblePictureFormat.CropLeft = ExtractDimensionsFromObject(ShapeFunctions.GetPropertyFromDialog(dlg, "CropLeft"));
            return visiblePictureFormat;
        }

        /// <summary>
        /// Method removes Unit of Measure and returns a float val of the crop size
        /// </summary>
        /// <param name="aCroppedAmount">Object returned from dialog - Measured in Points</param>
        /// <returns>float of cropped amount</returns>
        private static float ExtractDimensionsFromObject(Object aCroppedAmount)
        {
            // Only the " pt" suffix is removed; e.g. "12.5 pt" gives 12.5.
            string strMeasureUnit = " pt";
            string strObj = aCroppedAmount.ToString();
            string strCroppedAmount = strObj.Replace(strMeasureUnit, "");
            // float.Parse uses the current culture and throws FormatException for any other unit
            // or non-numeric text.
            return float.Parse(strCroppedAmount);
        }



        /// <summary>
        /// Method determines if Word 2007 setCropped data will allow the cropped values passed to it.
        /// Word 2007 doesnt allow a crop value > 1584.  These values are used when shape is scaled 
        /// </summary>
        /// <param name="myCroppedData">PictureFormatProperties struct containing current crop values</param>
        /// <returns>Bool - Is a value within the 2007 Range</returns>
        private static bool IsCropData2007Compatible(PictureFormatProperties myCroppedData)
        {
            // Versions before 2007 always pass. From 2007 on, every crop side must pass
            // IsCropValueAllowed, and the first one that fails returns false.
            if (CompressionConfig.fltWRDVersionNumber >= WRDCompInterface.WORD_2007_VERSION)
            {
                if (!IsCropValueAllowed(myCroppedData.CropBottom))
                {
                    return false;
                }
                if (!IsCropValueAllowed(myCroppedData.CropTop))
                {
                    return false;
                }
                if (!IsCropValueAllowed(myCroppedData.CropLeft))
                {
                    return false;
                }
                if (!IsCropValueAllowed(myCroppedData.CropRight))
                {
                    return false;
                }

            }
            return true;
        }

        /// <summary>
        /// The interval is open: exactly -1584 or 1584 is rejected, while 1583.9 is accepted.
        /// </summary>
        private static bool IsCropValueAllowed(float myVal)
        {
            if (myVal > -1584 && myVal < 1584)
            {
                return true;
            }
            return false;
        }


        /// <summary>
        /// Method to call Application specific Method to scale pic shape backgrounds, can scale Inline or Shape objects
        /// </summary>
        /// <param name="objShape">Office Shape or InlineShape object</param>
        /// <returns>System.Drawing.Size obj structure</returns>
        private static Size ScalePicRect(Object objShape, System.Drawing.Image origImage)
        {
            // Like ScaleShape, anything that is not a Word.Shape is cast to Word.InlineShape.
            if (objShape is Word.Shape)
            {
                return ScaleShapePicRect((Word.Shape)objShape, origImage);
            }
            else
            {
                return ScaleInlinePicRect((Word.InlineShape)objShape, origImage);
            }
        }

        /// <summary>
        /// Method to scale pic shape backgrounds.
        /// </summary>
        /// <param name="aShape">Office Shape object</param>
        /// <returns>System.Drawing.Size obj structure</returns>
        private static Size ScaleShapePicRect(Word.Shape aShape, System.Drawing.Image origImage)
        {
            // A picture fill is sized from the bitmap's pixel dimensions, not from a measured full
            // size, and keeps the bitmap's height-to-width proportion.
            int origDPI = (int)origImage.HorizontalResolution;
            float currentWidth = aShape.Width;        // points
            float currentHeight = aShape.Height;      // points
            float origWidth = origImage.Width;
            float origHeight = origImage.Height;
            float origRatio = origHeight / origWidth;
            // Shape points are divided directly by image pixels; e.g. a 200 × 100 pt shape over an
            // 800 × 400 px image gives ratios of 0.25 and 0.25.
            float widthRatio = (float)Math.Round(currentWidth / origWidth, 2);
            float heightRatio = (float)Math.Round(currentHeight / origHeight, 2);
            // decide if will be scaled, based on current compression level wire
            float newWidth = 0f;
            float newHeight = 0f;
            float levelThreshold = GetScalingThreshold(CompressionConfig.CompressionLevel);
            float reductionConst = 1 / levelThreshold;
            if (widthRatio < levelThreshold && heightRatio < levelThreshold)
            {  // set new size
                newWidth = currentWidth * reductionConst;
                // Height follows the new width through the bitmap's proportion. With threshold
                // 0.60, width = 200 / 0.6 ≈ 333.3 and height = 333.3 × 0.5 ≈ 166.7, which round to
                // 333 × 167.
                newHeight = newWidth * origRatio;
            }
            else
            {
                // Otherwise the bitmap's own pixel size is requested.
                newWidth = origWidth;
                newHeight = origHeight;
            }
            // OutputImageDPI is a shared setting. Forcing 72 here also affects every later
            // InsertNewImage and CompressBackground call in the run that reads it.
            CompressionConfig.OutputImageDPI = 72;
            newWidth = (float)Math.Round(newWidth, 0);
            newHeight = (float)Math.Round(newHeight, 0);
            return new Size((int)newWidth, (int)newHeight);
        }


        /// <summary>
        /// Method to scale pic inline shape backgrounds.
        /// </summary>
        /// <param name="aShape">Office InlineShape object</param>
        /// <returns>System.Drawing.Size obj structure</returns>
        private static Size ScaleInlinePicRect(Word.InlineShape aShape, System.Drawing.Image origImage)
        {
            // Same calculation as ScaleShapePicRect, with width and height taken from the
            // InlineShape.
            int origDPI = (int)origImage.HorizontalResolution;
            float currentWidth = aShape.Width;        // points
            float currentHeight = aShape.Height;      // points
            float origWidth = origImage.Width;
            float origHeight = origImage.Height;
            float origRatio = origHeight / origWidth;
            float widthRatio = (float)Math.Round(currentWidth / origWidth, 2);
            float heightRatio = (float)Math.Round(currentHeight / origHeight, 2);
            // decide if will be scaled, based on current compression level wire
            float newWidth = 0f;
            float newHeight = 0f;
            float levelThreshold = GetScalingThreshold(CompressionConfig.CompressionLevel);
            float reductionConst = 1 / levelThreshold;
            if (widthRatio < levelThreshold && heightRatio < levelThreshold)
            {  // set new size
                newWidth = currentWidth * reductionConst;
                newHeight = newWidth * origRatio;
            }
            else
            {
                newWidth = origWidth;
                newHeight = origHeight;
            }
            // Also forces the shared output DPI to 72 for the rest of the run.
            CompressionConfig.OutputImageDPI = 72;
            newWidth = (float)Math.Round(newWidth, 0);
            newHeight = (float)Math.Round(newHeight, 0);
            return new Size((int)newWidth, (int)newHeight);
        }

        /// <summary>
        /// Method to scale background images
        /// </summary>
        /// <param name="strOriginalImagePath">Original path to image stored on disk</param>
        /// <param name="docBackground">Office Shape object</param>
        /// <param name="currentDoc">Office active Document</param>
        /// <returns></returns>
        private static Size ScaleBackground(string strOriginalImagePath, Word.Shape docBackground, Word.Document currentDoc)
        {
            Bitmap origImage = ICL.ICL.LoadImageFromFile(strOriginalImagePath);

            CompressionConfig.OutputImageDPI = 72;
            float imgWidth = origImage.Width;
            float imgHeight = origImage.Height;
            float pageWidth = currentDoc.PageSetup.PageWidth;        // points
            float pageHeight = currentDoc.PageSetup.PageHeight;      // points

            float widthRatio = pageWidth / imgWidth;
            float heightRatio = pageHeight / imgHeight;
            float levelThreshold = GetScalingThreshold(CompressionConfig.CompressionLevel);
            float reductionConst = 1 / levelThreshold;

            float newWidth = 0f;
            float newHeight = 0f;

            // decide if will be scaled, based on current compression level
            if (widthRatio < levelThreshold && heightRatio < levelThreshold)
            {
                newWidth = pageWidth * reductionConst;
                newHeight = pageHeight * reductionConst;
            }
            else
            {
                newWidth = imgWidth;
                newHeight = imgHeight;
            }

            newWidth = (float)Math.Round(newWidth, 2);
            newHeight = (float)Math.Round(newHeight, 2);
            return new Size((int)newWidth, (int)newHeight);
        }

        /// <summary>
        /// Method to return scaling threshold factor for the current compression level
        /// </summary>
        /// <param name="cmpLevel">The compression level of the current process</param>
        /// <returns>float of the scaling threshold</returns>
        private static float GetScalingThreshold(CompLevel cmpLevel)
        {
            // Any level outside these three returns 0. The callers' "ratio < threshold" tests are
            // then false for positive ratios, so full size is kept; reductionConst becomes
            // infinity but is not used.
            float scalingThreshold = 0f;
            switch (cmpLevel)
            {
                // A lower threshold reduces fewer pictures. At 0.60, both ratios must be below
                // 0.60 before the target becomes 1 / 0.6 ≈ 1.67 times the displayed size.
                case CompLevel.C_Normal:
                    scalingThreshold = .60f;
                    break;
                case CompLevel.C_Medium:
                    scalingThreshold = .75f;
                    break;
                case CompLevel.C_Optimum:
                    scalingThreshold = 1f;
                    break;
            }
            return scalingThreshold;
        }

        /// <summary>
        /// Method to Remove negative cropping below 2007 - CropBottom
        /// </summary>
        /// <param name="myPicFormat">PictureFormat Obj</param>
        private static void ChangeShapeDimIfNegCrop(Word.PictureFormat myPicFormat)
        {
            if (myPicFormat.CropBottom < 0)
            {
                myPicFormat.CropBottom = 0;
            }
            if (myPicFormat.CropTop < 0)
            {
                myPicFormat.CropTop = 0;
            }
            if (myPicFormat.CropRight < 0)
            {
                myPicFormat.CropRight = 0;
            }
            if (myPicFormat.CropLeft < 0)
            {
                myPicFormat.CropLeft = 0;
            }
        }

        /// <summary>
        /// Method to Remove negative cropping below 2007
        /// </summary>
        /// <param name="aShape">Office Shape Obj</param>
        private static void ChangeShapeDimIfNegCrop(Word.Shape aShape)
        {
            // Each side is checked separately; e.g. crops of −5 top and 10 left become 0 top and
            // 10 left. The writes go straight to the shape in the document.
            if (aShape.PictureFormat.CropBottom < 0)
            {
                aShape.PictureFormat.CropBottom = 0;
            }
            if (aShape.PictureFormat.CropTop < 0)
            {
                aShape.PictureFormat.CropTop = 0;
            }
            if (aShape.PictureFormat.CropRight < 0)
            {
                aShape.PictureFormat.CropRight = 0;
            }
            if (aShape.PictureFormat.CropLeft < 0)
            {
                aShape.PictureFormat.CropLeft = 0;
            }
        }

        /// <summary>
        /// Method to Remove negative cropping below 2007
        /// </summary>
        /// <param name="aShape">InlineShape Office Obj</param>
        private static void ChangeShapeDimIfNegCrop(Word.InlineShape aShape)
        {
            // Same per-side zeroing for an inline shape, written directly to its PictureFormat.
            if (aShape.PictureFormat.CropBottom < 0)
            {
                aShape.PictureFormat.CropBottom = 0;
            }
            if (aShape.PictureFormat.CropTop < 0)
            {
                aShape.PictureFormat.CropTop = 0;
            }
            if (aShape.PictureFormat.CropRight < 0)
            {
                aShape.PictureFormat.CropRight = 0;
            }
            if (aShape.PictureFormat.CropLeft < 0)
            {
                aShape.PictureFormat.CropLeft = 0;
            }
        }

        /// <summary>
        /// Method to detect onegative cropping value
        /// </summary>
        /// <param name="aShape">InlineShape Office Obj</param>
        /// <returns>bool</returns>
        private static bool HasNegativeCroppedData(Word.InlineShape aShape)
        {
            if (aShape.PictureFormat.CropBottom < 0)
            {
                return true;
            }
            if (aShape.PictureFormat.CropTop < 0)
            {
                return true;
            }
            if (aShape.PictureFormat.CropRight < 0)
            {
                return true;
            }
            if (aShape.PictureFormat.CropLeft < 0)
            {
                return true;
            }
            return false;
        }

        #region SHAPE_SETTINGS_CLASS_METHODS

        /// <summary>
        /// Method to retrieve the current settings of any Mircro Office Shape Object (Shape, InlineShpe) and returns them as a Settings Class
        /// </summary>
        /// <param name="aShape">Type of Ofice Shape object</param>
        /// <param name="myResultArgs">Standard result args of wrapper</param>
        /// <returns>Generic class of generic ShapeProperties for all Office Shape objects</returns>
        private static Object GetVitals(Object aShape, Object myShapeColl, ResultArgs myResultArgs, ResizeInfo myResizeInfo)
        {
            // Returns ShapeProperties for a Word.Shape (canvas items included) and
            // InlineShapeProperties for anything else. Callers hold the result as object, and
            // SetVitals casts it back by the target's type.
            if (aShape is Word.Shape)
            {
                CommonUtil.WriteCompressionMsg("\tGet Shape Vitals");
                // false skips reading the position here, because it is taken from
                // myResizeInfo.ShapePosition, which was captured before the scaling steps.
                ShapeProperties s = GetShapeVitals((Word.Shape)aShape, myResultArgs, false);
                s.PosInfo = myResizeInfo.ShapePosition;
                return s;
            }
            else
            {
                CommonUtil.WriteCompressionMsg("\tGet InlineShape Vitals");
                // myResizeInfo is passed on so that negative crops can be rescaled inside
                // GetPictureFormat.
                return GetInlineShapeVitals((Word.InlineShape)aShape, myResultArgs, myResizeInfo);
            }
        }

        /// <summary>
        /// Method to set the current settings of any Mircro Office Shape Object (Shape, InlineShpe) based upon a generic class
        /// </summary>
        /// <param name="aShape">Type of Ofice Shape object to apply the settings to</param>
        /// <param name="shapeProps">Generic class of generic ShapeProperties for all Office Shape objects</param>
        private static void SetVitals(object aShape, object shapeProps)
        {

            // Dispatch is by the runtime type of the new object, so ShapeProperties given with an
            // InlineShape, or the reverse, fails the cast.
            if (aShape is Word.Shape)
            {
                SetShapeVitals((Word.Shape)aShape, (ShapeProperties)shapeProps);
            }
            else
            {
                SetInlineShapeVitals((Word.InlineShape)aShape, (InlineShapeProperties)shapeProps);
            }
        }

        /// <summary>
        /// gets shape vitals
        /// </summary>
        /// <param name="aShape"></param>
        /// <param name="myResultArgs"></param>
        /// <returns>shapeproperties</returns>
        public static ShapeProperties GetShapeVitals(Word.Shape aShape, ResultArgs myResultArgs, bool blGetPosInfo)
        {
            // The shape is selected and the document repaginated before reading. The numbered
            // progress messages show how far the method got if a step throws.
            ShapeProperties myShapeProp = new ShapeProperties();
            CompressionConfig.wrdActiveDocument.UndoClear();
            object shpSelected = true;
            aShape.Select(ref shpSelected);
            CompressionConfig.wrdActiveDocument.Repaginate();
            CommonUtil.WriteCompressionMsg("\t1");
            // The position is read only when asked for; GetVitals replaces it with the ResizeInfo
            // position anyway.
            if (blGetPosInfo)
            {
                myShapeProp.PosInfo = ShapeFunctions.GetShapePosition(aShape);
            }
            CommonUtil.WriteCompressionMsg("\t2");
            myShapeProp.Name = aShape.Name;
            myShapeProp.Rotation = aShape.Rotation;
            // Errors are swallowed here, leaving PictureFormat at its defaults. For a compressed,
            // cropped result, this call also clears or rescales the crop on the source shape
            // before reading it.
            try
            {
                myShapeProp.PictureFormat = ShapeFunctions.GetPictureFormat(aShape.PictureFormat, myResultArgs);
            }
            catch { }
            CommonUtil.WriteCompressionMsg("\t3");
            myShapeProp.Visible = aShape.Visible;
            // Relative positions are recorded only for grouped shapes; SetShapeVitals applies them
            // under the same test.
            if (ShapeFunctions.IsGroupedShape(aShape))
            {
                myShapeProp.RelativeHorizontalPosition = aShape.RelativeHorizontalPosition;
                myShapeProp.RelativeVerticalPosition = aShape.RelativeVerticalPosition;
            }
            CommonUtil.WriteCompressionMsg("\t4");
            CompressionConfig.wrdActiveDocument.UndoClear();
            // GetWrapFormat may select the shape and query a dialog when its wrap type is none.
            myShapeProp.WrapFormat = GetWrapFormat(aShape.WrapFormat, aShape);
            CommonUtil.WriteCompressionMsg("\t5");
            // The lookup scans every hyperlink in the active document.
            myShapeProp.Hyperlink = FindHyperLinkIfExists(aShape);
            CommonUtil.WriteCompressionMsg("\t6");
            return myShapeProp;
        }

        /// <summary>
        /// Saved properties are written in this order: relative positions for grouped shapes, wrap
        /// format, z-order, picture format, name, rotation, visibility, hyperlink, and last
        /// position and size. Picture format, name, rotation, visibility and position each swallow
        /// their own exceptions. The wrap and z-order calls are not wrapped, so a failure there
        /// propagates.
        /// </summary>
        public static void SetShapeVitals(Word.Shape aShape, ShapeProperties currentSettings)
        {
            CommonUtil.WriteCompressionMsg("\t1");
            CompressionConfig.wrdActiveDocument.UndoClear();
            object shpSelected = true;
            aShape.Select(ref shpSelected);
            CompressionConfig.wrdActiveDocument.Repaginate();
            CommonUtil.WriteCompressionMsg("\t2");
            // Same grouped-shape test as in GetShapeVitals, so the relative positions are only
            // written when they were recorded.
            if (ShapeFunctions.IsGroupedShape(aShape))
            {
                if (aShape.RelativeHorizontalPosition != currentSettings.RelativeHorizontalPosition)
                {
                    aShape.RelativeHorizontalPosition = currentSettings.RelativeHorizontalPosition;
                }
                if (aShape.RelativeVerticalPosition != currentSettings.RelativeVerticalPosition)
                {
                    aShape.RelativeVerticalPosition = currentSettings.RelativeVerticalPosition;
                }
            }
            CommonUtil.WriteCompressionMsg("\t3");
            CommonUtil.WriteCompressionMsg("\t4");
            // SetWrapFormat leaves the wrap types none and behind alone; SetZOrder, right after
            // it, sets those from the saved Wrap value.
            SetWrapFormat(aShape.WrapFormat, currentSettings.WrapFormat);
            CompressionConfig.wrdActiveDocument.UndoClear();
            SetZOrder(aShape, currentSettings.WrapFormat);
            CommonUtil.WriteCompressionMsg("\t5");

            CommonUtil.WriteCompressionMsg("\t6");
            try
            {
                SetPictureFormat(aShape.PictureFormat, currentSettings.PictureFormat);
            }
            catch { }

            CommonUtil.WriteCompressionMsg("\t7");
            try
            {
                aShape.Name = currentSettings.Name;
            }
            catch { }
            try
            {
                aShape.Rotation = currentSettings.Rotation;
            }
            catch { }

            CommonUtil.WriteCompressionMsg("\t8");
            // Visibility is written only when it differs, and a refusal is ignored.
            if (aShape.Visible != currentSettings.Visible)
            {
                try
                {
                    aShape.Visible = currentSettings.Visible;
                }
                catch { }
            }
            SetHyperLinkToShapeIfPopulated(aShape, currentSettings.Hyperlink);
            // Position and size go last, from the PosInfo captured before compression.
            // SetShapePosition leaves the aspect ratio locked afterwards.
            try
            {
                SetShapePosition(aShape, currentSettings.PosInfo);
            }
            catch { }

            CommonUtil.WriteCompressionMsg("\t9");
        }

        /// <summary>
        /// Reads a smaller set than GetShapeVitals: position, alternative text, name, rotation and
        /// visibility, with no selection, undo clearing or error handling.
        /// </summary>
        public static ShapeProperties GetGroupedVitals(Word.Shape aShape)
        {
            ShapeProperties myShapeProp = new ShapeProperties();
            myShapeProp.PosInfo = ShapeFunctions.GetShapePosition(aShape);
            myShapeProp.AlternativeText = aShape.AlternativeText;
            myShapeProp.Name = aShape.Name;
            myShapeProp.Rotation = aShape.Rotation;
            myShapeProp.Visible = aShape.Visible;
            return myShapeProp;
        }

        /// <summary>
        /// Restores alternative text, name and visibility, each in its own try. The position and
        /// rotation that GetGroupedVitals reads are not written here.
        /// </summary>
        public static void SetGroupedVitals(Word.Shape aShape, ShapeProperties currentSettings)
        {
            try
            {
                aShape.AlternativeText = currentSettings.AlternativeText;
            }
            catch { }
            try
            {
                aShape.Name = currentSettings.Name;
            }
            catch { }
            try
            {
                aShape.Visible = currentSettings.Visible;
            }
            catch { }
        }

        /// <summary>
        /// Stores the smallest of the six heights and of the six widths in the ref values, which
        /// must start above any real size (the caller passes 99999). The zoom is then chosen from
        /// the height alone.
        /// </summary>
        private static void FindLowestVal(float flt500Height, float flt250Height, float flt100Height, float flt50Height,
            float flt25Height, float flt10Height, float flt500Width, float flt250Width, float flt100Width, float flt50Width,
            float flt25Width, float flt10Width, ref float fltLowestHeight, ref float fltLowestWidth, ref int intZoomPer)
        {
            float[] HeightRange;
            HeightRange = new float[] { flt500Height, flt250Height, flt100Height, flt50Height, flt25Height, flt10Height };
            // Only strictly smaller values replace the running minimum, so with equal heights the
            // earlier entry in the array keeps the minimum.
            foreach (float hRange in HeightRange)
            {
                if (hRange < fltLowestHeight)
                {
                    fltLowestHeight = hRange;
                }
            }
            float[] WidthRange;
            WidthRange = new float[] { flt500Width, flt250Width, flt100Width, flt50Width, flt25Width, flt10Width };
            foreach (float wRange in WidthRange)
            {
                if (wRange < fltLowestWidth)
                {
                    fltLowestWidth = wRange;
                }
            }
            // Ties go to the first match in the order 500, 250, 100, 50, 25, 10; e.g. heights 120,
            // 118, 118 at 500, 250 and 100 pick 250. The width may come from a different zoom than
            // the one returned.
            if (fltLowestHeight == flt500Height)
            {
                intZoomPer = 500;
            }
            else if (fltLowestHeight == flt250Height)
            {
                intZoomPer = 250;
            }
            else if (fltLowestHeight == flt100Height)
            {
                intZoomPer = 100;
            }
            else if (fltLowestHeight == flt50Height)
            {
                intZoomPer = 50;
            }
            else if (fltLowestHeight == flt25Height)
            {
                intZoomPer = 25;
            }
            else if (fltLowestHeight == flt10Height)
            {
                intZoomPer = 10;
            }
        }

        /// <summary>
        /// Reads the inline picture's size in Normal view at several zoom levels and keeps the
        /// smallest width and height seen, plus the zoom that gave that height. It then reads
        /// alternative text, line, picture format and hyperlink. The window is left in Normal view
        /// at 100%.
        /// </summary>
        private static InlineShapeProperties GetInlineShapeVitals(Word.InlineShape aShape, ResultArgs myResultArgs, ResizeInfo myResizeInfo)
        {
            CompressionConfig.wrdActiveDocument.UndoClear();
            aShape.Select();

            // The view type and zoom are window settings of the active document and stay changed
            // after the method returns.
            CompressionConfig.wrdActiveDocument.ActiveWindow.View.Type = Word.WdViewType.wdNormalView;
            CompressionConfig.wrdActiveDocument.ActiveWindow.View.Zoom.Percentage = 500;
            float flt500Height = aShape.Height;
            float flt500Width = aShape.Width;

            CompressionConfig.wrdActiveDocument.ActiveWindow.View.Zoom.Percentage = 250;
            float flt250Height = aShape.Height;
            float flt250Width = aShape.Width;

            CompressionConfig.wrdActiveDocument.UndoClear();
            CompressionConfig.wrdActiveDocument.ActiveWindow.View.Zoom.Percentage = 50;
            float flt50Height = aShape.Height;
            float flt50Width = aShape.Width;

            CompressionConfig.wrdActiveDocument.ActiveWindow.View.Zoom.Percentage = 25;
            float flt25Height = aShape.Height;
            float flt25Width = aShape.Width;


            CompressionConfig.wrdActiveDocument.ActiveWindow.View.Zoom.Percentage = 10;
            // Nothing is measured at 10%. Both values are set to 99999, which equals the start
            // value, so they can only be chosen if no measured height is lower.
            float flt10Width = 99999f;
            float flt10Height = 99999f;


            // check other zooms
            CompressionConfig.wrdActiveDocument.ActiveWindow.View.Zoom.Percentage = 100;
            float flt100Height = aShape.Height;
            float flt100Width = aShape.Width;


            CompressionConfig.wrdActiveDocument.UndoClear();

            // Start values for the minimum search; every real measurement is expected to be below
            // them.
            float fltLowestHeight = 99999;
            float fltLowestWidth = 99999;
            int intZoomPer = 0;

            // FindLowestVal fills the two minimums and the zoom percentage through ref arguments.
            FindLowestVal(flt500Height, flt250Height, flt100Height, flt50Height, flt25Height, flt10Height, flt500Width,
                flt250Width, flt100Width, flt50Width, flt25Width, flt10Width, ref fltLowestHeight, ref fltLowestWidth, ref intZoomPer);



            CompressionConfig.wrdActiveDocument.UndoClear();

            InlineShapeProperties myInlineShapeProp = new InlineShapeProperties();
            // Both minimums are floored to whole points; e.g. 144.7 becomes 144.
            myInlineShapeProp.Width = GetLowerFloatValue(fltLowestWidth);
            myInlineShapeProp.Height = GetLowerFloatValue(fltLowestHeight);
            myInlineShapeProp.intZoomPer = intZoomPer;
            myInlineShapeProp.AlternativeText = aShape.AlternativeText;
            try
            {
                myInlineShapeProp.Line = ShapeFunctions.GetLineFormat(aShape.Line);
            }
            catch { }
            // For a compressed, cropped result, GetPictureFormat clears or rescales the crop on
            // the old inline shape before reading it.
            try
            {
                myInlineShapeProp.PictureFormat = ShapeFunctions.GetPictureFormat(aShape.PictureFormat, myResultArgs, myResizeInfo);
            }
            catch { }
            myInlineShapeProp.Hyperlink = FindHyperLinkIfExists(aShape);
            return myInlineShapeProp;
        }

        /// <summary>
        /// Math.Floor rounds toward negative infinity, so 3.9 gives 3 and −3.2 gives −4.
        /// </summary>
        private static float GetLowerFloatValue(float fltOriginal)
        {
            return (float)Math.Floor(fltOriginal);
        }

        /// <summary>
        /// Restores the saved inline properties in Normal view at 500% zoom, which the window keeps
        /// afterwards. Line, picture format and alternative text are each wrapped in try. Height,
        /// width and the hyperlink call are not, so a failure in height or width reaches
        /// InsertNewImage's caller.
        /// </summary>
        private static void SetInlineShapeVitals(Word.InlineShape aShape, InlineShapeProperties currentSettings)
        {
            CompressionConfig.wrdActiveDocument.ActiveWindow.View.Type = Word.WdViewType.wdNormalView;
            CompressionConfig.wrdActiveDocument.ActiveWindow.View.Zoom.Percentage = 500;
            aShape.Select();
            // The aspect ratio is locked before the size is written below, height first and then
            // width.
            aShape.LockAspectRatio = Microsoft.Office.Core.MsoTriState.msoTrue;
            CompressionConfig.wrdActiveDocument.Repaginate();
            try
            {
                ShapeFunctions.SetLineFormat(aShape.Line, currentSettings.Line);
            }
            catch { }
            try
            {
                SetPictureFormat(aShape.PictureFormat, currentSettings.PictureFormat);
            }
            catch { }

            try
            {
                aShape.AlternativeText = currentSettings.AlternativeText;
            }
            catch { }
            // The saved values are the floored minimum sizes from GetInlineShapeVitals.
            aShape.Height = currentSettings.Height;
            aShape.Width = currentSettings.Width;
            SetHyperLinkToShapeIfPopulated(aShape, currentSettings.Hyperlink);
        }

        /// <summary>
        /// Only RGB is copied; other ColorFormat settings are not carried across.
        /// </summary>
        private static void SetColorFormat(Word.ColorFormat colorFormat, ColorFormatProperties colorSettings)
        {
            colorFormat.RGB = colorSettings.RGB;
        }

        /// <summary>
        /// Reads only RGB, matching SetColorFormat.
        /// </summary>
        private static ColorFormatProperties GetColorFormat(Word.ColorFormat colorFormat)
        {
            ColorFormatProperties myColorProp = new ColorFormatProperties();
            myColorProp.RGB = colorFormat.RGB;
            return myColorProp;
        }

        private static FillFormatProperties GetFillFormat(Word.FillFormat fillFormat)
        {
            FillFormatProperties myFillProp = new FillFormatProperties();
            try
            {
                myFillProp.BackColor = ShapeFunctions.GetColorFormat(fillFormat.BackColor);
            }
            catch { }
            try
            {
                myFillProp.ForeColor = ShapeFunctions.GetColorFormat(fillFormat.ForeColor);
            }
            catch { }
            try
            {
                myFillProp.Transparency = fillFormat.Transparency;
            }
            catch { }
            try
            {
                myFillProp.Visible = fillFormat.Visible;
            }
            catch { }
            return myFillProp;
        }

        private static void SetFillFormat(Word.FillFormat fillFormat, FillFormatProperties fillSettings)
        {
            try
            {
                SetColorFormat(fillFormat.BackColor, fillSettings.BackColor);
            }
            catch { }
            try
            {
                SetColorFormat(fillFormat.ForeColor, fillSettings.ForeColor);
            }
            catch { }
            try
            {
                fillFormat.Transparency = fillSettings.Transparency;
            }
            catch { }
            try
            {
                fillFormat.Visible = fillSettings.Visible;
            }
            catch { }
        }

        /// <summary>
        /// Every property is read in its own try, so a property Word refuses for this shape keeps
        /// its default while the rest are still read.
        /// </summary>
        private static LineFormatProperties GetLineFormat(Word.LineFormat lineFormat)
        {
            LineFormatProperties myLineProp = new LineFormatProperties();
            try
            {
                myLineProp.BackColor = ShapeFunctions.GetColorFormat(lineFormat.BackColor);
            }
            catch { }
            try
            {
                myLineProp.BeginArrowheadLength = lineFormat.BeginArrowheadLength;
            }
            catch { }
            try
            {
                myLineProp.BeginArrowheadStyle = lineFormat.BeginArrowheadStyle;
            }
            catch { }
            try
            {
                myLineProp.BeginArrowheadWidth = lineFormat.BeginArrowheadWidth;
            }
            catch { }
            try
            {
                myLineProp.DashStyle = lineFormat.DashStyle;
            }
            catch { }
            try
            {
                myLineProp.EndArrowheadLength = lineFormat.EndArrowheadLength;
            }
            catch { }
            try
            {
                myLineProp.EndArrowheadStyle = lineFormat.EndArrowheadStyle;
            }
            catch { }
            try
            {
                myLineProp.EndArrowheadWidth = lineFormat.EndArrowheadWidth;
            }
            catch { }
            try
            {
                myLineProp.ForeColor = ShapeFunctions.GetColorFormat(lineFormat.ForeColor);
            }
            catch { }
            try
            {
                myLineProp.Pattern = lineFormat.Pattern;
            }
            catch { }
            try
            {
                myLineProp.Style = lineFormat.Style;
            }
            catch { }
            try
            {
                myLineProp.Transparency = lineFormat.Transparency;
            }
            catch { }
            try
            {
                myLineProp.Visible = lineFormat.Visible;
            }
            catch { }
            try
            {
                myLineProp.Weight = lineFormat.Weight;
            }
            catch { }
            return myLineProp;
        }

        /// <summary>
        /// The two colour assignments are outside any try, so a failure on either ends the method
        /// and the properties after it are not written. SetInlineShapeVitals wraps the whole call.
        /// </summary>
        private static void SetLineFormat(Word.LineFormat lineFormat, LineFormatProperties lineSettings)
        {
            ShapeFunctions.SetColorFormat(lineFormat.BackColor, lineSettings.BackColor);

            try { lineFormat.BeginArrowheadLength = lineSettings.BeginArrowheadLength; }
            catch { }
            try { lineFormat.BeginArrowheadStyle = lineSettings.BeginArrowheadStyle; }
            catch { }
            try { lineFormat.BeginArrowheadWidth = lineSettings.BeginArrowheadWidth; }
            catch { }
            try { lineFormat.DashStyle = lineSettings.DashStyle; }
            catch { }
            try { lineFormat.EndArrowheadLength = lineSettings.EndArrowheadLength; }
            catch { }
            try { lineFormat.EndArrowheadStyle = lineSettings.EndArrowheadStyle; }
            catch { }
            try { lineFormat.EndArrowheadWidth = lineSettings.EndArrowheadWidth; }
            catch { }
            ShapeFunctions.SetColorFormat(lineFormat.ForeColor, lineSettings.ForeColor);
            try { lineFormat.Pattern = lineSettings.Pattern; }
            catch { }
            try { lineFormat.Style = lineSettings.Style; }
            catch { }
            try { lineFormat.Transparency = lineSettings.Transparency; }
            catch { }
            try { lineFormat.Visible = lineSettings.Visible; }
            catch { }
            try { lineFormat.Weight = lineSettings.Weight; }
            catch { }
        }

        /// <summary>
        /// Scans every hyperlink in the active document. It returns the first whose shape has the
        /// same ID as a Word.Shape, or whose range starts where the inline shape's range starts.
        /// For a Word.Shape the inline reference is null, and the reverse for an inline shape, so
        /// the comparison that does not apply throws inside its try and is ignored. With no match,
        /// blPopulated stays false.
        /// </summary>
        private static HyperlinkSettings FindHyperLinkIfExists(Object aShape)
        {
            HyperlinkSettings currentHyperlink = new HyperlinkSettings();
            currentHyperlink.blPopulated = false;
            Word.Shape currentShape = null;
            Word.InlineShape currentInlineShape = null;
            if (aShape is Word.Shape)
            {
                currentShape = (Word.Shape)aShape;
            }
            else
            {
                currentInlineShape = (Word.InlineShape)aShape;
            }
            if (CompressionConfig.wrdActiveDocument.Hyperlinks.Count > 0)
            {
                foreach (Word.Hyperlink aHyperlink in CompressionConfig.wrdActiveDocument.Hyperlinks)
                {
                    try
                    {
                        if (aHyperlink.Shape.ID == currentShape.ID)
                        {   // get settings and yield
                            try
                            {
                                currentHyperlink = GetHyperlinkSettings(aHyperlink);
                                break;
                            }
                            catch { }
                        }
                    }
                    catch { }
                    try
                    {
                        if (aHyperlink.Range.Start == currentInlineShape.Range.Start)
                        {   // get settings and yield
                            try
                            {
                                currentHyperlink = GetHyperlinkSettings(aHyperlink);
                                break;
                            }
                            catch { }
                        }
                    }
                    catch { }
                }
            }
            return currentHyperlink;
        }

        /// <summary>
        /// Acts only when blPopulated is set. It adds a new hyperlink on the shape's anchor range,
        /// or on the inline shape's own range, with the saved address, sub-address, screen tip,
        /// display text and target, and ignores any failure.
        /// </summary>
        private static void SetHyperLinkToShapeIfPopulated(Object aShape, HyperlinkSettings myHyperLinkSettings)
        {
            if (myHyperLinkSettings.blPopulated)
            {    // if hyperlink exists
                Object anchorRange = null;
                if (aShape is Word.Shape)
                {
                    anchorRange = ((Word.Shape)aShape).Anchor;
                }
                else
                {
                    anchorRange = ((Word.InlineShape)aShape).Range;
                }
                try
                {
                    CompressionConfig.wrdActiveDocument.Hyperlinks.Add(anchorRange, ref myHyperLinkSettings.Address,
                    ref myHyperLinkSettings.SubAddress, ref myHyperLinkSettings.ScreenTip, ref myHyperLinkSettings.TextToDisplay,
                    ref myHyperLinkSettings.Target);
                }
                catch { }
            }
        }

        /// <summary>
        /// Each field is read in its own try, and a failed read leaves that field at its default.
        /// </summary>
        private static HyperlinkSettings GetHyperlinkSettings(Word.Hyperlink hyperlink)
        {
            HyperlinkSettings myHyperlink = new HyperlinkSettings();
            try
            {
                myHyperlink.Address = hyperlink.Address;
            }
            catch { }
            try
            {
                myHyperlink.AddressOld = hyperlink.AddressOld;
            }
            catch { }
            try
            {
                myHyperlink.EmailSubject = hyperlink.EmailSubject;
            }
            catch { }
            try
            {
                myHyperlink.ScreenTip = hyperlink.ScreenTip;
            }
            catch { }
            try
            {
                myHyperlink.SubAddress = hyperlink.SubAddress;
            }
            catch { }
            try
            {
                myHyperlink.Target = hyperlink.Target;
            }
            catch { }
            try
            {
                myHyperlink.TextToDisplay = hyperlink.TextToDisplay;
            }
            catch { }
            // blPopulated is set even if every read failed, so SetHyperLinkToShapeIfPopulated will
            // still try to add the link.
            myHyperlink.blPopulated = true;
            return myHyperlink;
        }

        private static void SetHyperlinkSettings(Word.Hyperlink hyperlink, HyperlinkSettings hyperlinkSettings)
        {
            try
            {
                hyperlink.Address = (String)hyperlinkSettings.Address;
            }
            catch { }
            try
            {
                hyperlink.EmailSubject = (String)hyperlinkSettings.EmailSubject;
            }
            catch { }
            try
            {
                hyperlink.ScreenTip = (String)hyperlinkSettings.ScreenTip;
            }
            catch { }
            try
            {
                hyperlink.SubAddress = (String)hyperlinkSettings.SubAddress;
            }
            catch { }
            try
            {
                hyperlink.Target = (String)hyperlinkSettings.Target;
            }
            catch { }
            try
            {
                hyperlink.TextToDisplay = (string)hyperlinkSettings.TextToDisplay;
            }
            catch { }
        }

        /// <summary>
        /// This overload uses an empty ResizeInfo, so ClearCroppedData leaves negative crops as
        /// they are.
        /// </summary>
        private static PictureFormatProperties GetPictureFormat(Word.PictureFormat picFormat, ResultArgs myResultArgs)
        {
            ResizeInfo myResizeInfo = new ResizeInfo();
            myResizeInfo.IsEmpty = true;
            return GetPictureFormat(picFormat, myResultArgs, myResizeInfo);
        }

        /// <summary>
        /// When myResultArgs shows a new image that ICL cropped, the crop is first cleared (or
        /// rescaled if negative) on picFormat itself, that is, on the shape about to be replaced.
        /// The values read afterwards are these adjusted ones. Each read has its own try, and a
        /// null myResultArgs skips the clearing.
        /// </summary>
        private static PictureFormatProperties GetPictureFormat(Word.PictureFormat picFormat, ResultArgs myResultArgs, ResizeInfo myResizeInfo)
        {
            PictureFormatProperties myPicFormatProp = new PictureFormatProperties();
            if (myResultArgs != null)
            {
                if (!myResultArgs.IsOriginal && myResultArgs.Cropped)
                {
                    ClearCroppedData(picFormat, myResizeInfo, myResultArgs);
                }
            }
            try
            {
                myPicFormatProp.Brightness = picFormat.Brightness;
            }
            catch { }
            try
            {
                myPicFormatProp.ColorType = picFormat.ColorType;
            }
            catch { }
            try
            {
                myPicFormatProp.Contrast = picFormat.Contrast;
            }
            catch { }
            try
            {
                myPicFormatProp.CropBottom = picFormat.CropBottom;
            }
            catch { }
            try
            {
                myPicFormatProp.CropTop = picFormat.CropTop;
            }
            catch { }
            try
            {
                myPicFormatProp.CropRight = picFormat.CropRight;
            }
            catch { }
            try
            {
                myPicFormatProp.CropLeft = picFormat.CropLeft;
            }
            catch { }
            try
            {
                myPicFormatProp.TransparentBackground = picFormat.TransparentBackground;
            }
            catch { }
            try
            {
                myPicFormatProp.TransparencyColor = picFormat.TransparencyColor;
            }
            catch { }
            return myPicFormatProp;
        }

        /// <summary>
        /// Colour type, brightness and contrast are each attempted in their own try.
        /// </summary>
        private static void SetPictureFormat(Word.PictureFormat picFormat, PictureFormatProperties picFormatProp)
        {
            try
            {
                if (picFormatProp.ColorType != Microsoft.Office.Core.MsoPictureColorType.msoPictureMixed)        // word bug - this value is returned on a grayshale valuie
                {                                                                                        // but if you try to set it it throws an unavoidable error
                    picFormat.ColorType = picFormatProp.ColorType;
                }
            }
            catch { }
            try
            {
                picFormat.Brightness = picFormatProp.Brightness;
            }
            catch { }
            try
            {
                picFormat.Contrast = picFormatProp.Contrast;
            }
            catch { }

            // Zero crop values are skipped, so a side with no saved crop is never written and only
            // nonzero sides change.
            if (picFormatProp.CropBottom != 0)
            {
                try
                {
                    picFormat.CropBottom = picFormatProp.CropBottom;
                }
                catch { }
            }
            if (picFormatProp.CropTop != 0)
            {
                try
                {
                    picFormat.CropTop = picFormatProp.CropTop;
                }
                catch { }
            }
            if (picFormatProp.CropRight != 0)
            {
                try
                {
                    picFormat.CropRight = picFormatProp.CropRight;
                }
                catch { }
            }
            if (picFormatProp.CropLeft != 0)
            {
                try
                {
                    picFormat.CropLeft = picFormatProp.CropLeft;
                }
                catch { }
            }
        }

        /// <summary>
        /// Copies only the four crop sides, without error handling, so a shape whose PictureFormat
        /// cannot be read throws to the caller.
        /// </summary>
        private static PictureFormatProperties GetCroppedData(Word.PictureFormat myPicFormat)
        {
            PictureFormatProperties myPicFormatProp = new PictureFormatProperties();
            myPicFormatProp.CropBottom = myPicFormat.CropBottom;
            myPicFormatProp.CropLeft = myPicFormat.CropLeft;
            myPicFormatProp.CropRight = myPicFormat.CropRight;
            myPicFormatProp.CropTop = myPicFormat.CropTop;
            return myPicFormatProp;
        }

        private static void SetCroppedData(Word.PictureFormat myPicFormat, PictureFormatProperties myPicFormatProp)
        {
            if (myPicFormat.CropBottom != myPicFormatProp.CropBottom)
            {
                myPicFormat.CropBottom = myPicFormatProp.CropBottom;
            }
            if (myPicFormat.CropLeft != myPicFormatProp.CropLeft)
            {
                myPicFormat.CropLeft = myPicFormatProp.CropLeft;
            }
            if (myPicFormat.CropRight != myPicFormatProp.CropRight)
            {
                myPicFormat.CropRight = myPicFormatProp.CropRight;
            }
            if (myPicFormat.CropTop != myPicFormatProp.CropTop)
            {
                myPicFormat.CropTop = myPicFormatProp.CropTop;
            }
        }

        /// <summary>
        /// Clears the non-negative crops. With this empty ResizeInfo, negative crops are kept and
        /// no ResultArgs is needed.
        /// </summary>
        private static void ClearCroppedData(Word.PictureFormat myPicFormat)
        {
            ResizeInfo myResizeInfo = new ResizeInfo();
            myResizeInfo.IsEmpty = true;
            ClearCroppedData(myPicFormat, myResizeInfo, null);
        }

        /// <summary>
        /// Each side is handled on its own: a crop ≥ 0 becomes 0. A negative crop is kept, or, when
        /// ResizeInfo holds data from ScaleInlineShape, it is multiplied by source DPI / output DPI
        /// and by that axis's scale ratio. args must then be non-null. E.g. CropLeft −20 with a 300
        /// dpi source, 100 dpi output and width ratio 0.5 gives −20 × 3 × 0.5 = −30.
        /// </summary>
        private static void ClearCroppedData(Word.PictureFormat myPicFormat, ResizeInfo myResizeInfo, ResultArgs args)
        {
            if (myPicFormat.CropLeft >= 0)
            {
                myPicFormat.CropLeft = 0;
            }
            else if (!myResizeInfo.IsEmpty)
            {
                // Left and right use the width ratio; top and bottom use the height ratio.
                float w = myResizeInfo.fltOriginalImageDPI / args.OutputDPI;
                myPicFormat.CropLeft = myPicFormat.CropLeft * w * myResizeInfo.fltWidthScaleRatio;
            }
            if (myPicFormat.CropBottom >= 0)
            {
                myPicFormat.CropBottom = 0;
            }
            else if (!myResizeInfo.IsEmpty)
            {
                float h = myResizeInfo.fltOriginalImageDPI / args.OutputDPI;
                myPicFormat.CropBottom = myPicFormat.CropBottom * h * myResizeInfo.fltHeightScaleRatio;
            }
            if (myPicFormat.CropRight >= 0)
            {
                myPicFormat.CropRight = 0;
            }
            else if (!myResizeInfo.IsEmpty)
            {
                float w = myResizeInfo.fltOriginalImageDPI / args.OutputDPI;
                myPicFormat.CropRight = myPicFormat.CropRight * w * myResizeInfo.fltWidthScaleRatio;
            }
            if (myPicFormat.CropTop >= 0)
            {
                myPicFormat.CropTop = 0;
            }
            else if (!myResizeInfo.IsEmpty)
            {
                float h = myResizeInfo.fltOriginalImageDPI / args.OutputDPI;
                myPicFormat.CropTop = myPicFormat.CropTop * h * myResizeInfo.fltHeightScaleRatio;
            }
        }

        /// <summary>
        /// Width, height, left and top are captured in points as Word reports them.
        /// </summary>
        public static ShapePosInfo GetShapePosition(Word.Shape aShape)
        {
            ShapePosInfo myShapeInfo = new ShapePosInfo();
            myShapeInfo.width = aShape.Width;
            myShapeInfo.height = aShape.Height;
            myShapeInfo.leftPos = aShape.Left;
            myShapeInfo.topPos = aShape.Top;
            return myShapeInfo;
        }

        /// <summary>
        /// The aspect ratio is unlocked so width and height can be set independently, and only
        /// values that differ are written. Afterwards it is always locked, whatever it was before.
        /// </summary>
        public static void SetShapePosition(Word.Shape aShape, ShapePosInfo myShapePosInfo)
        {
            if (aShape.LockAspectRatio != Microsoft.Office.Core.MsoTriState.msoFalse)
            {
                aShape.LockAspectRatio = Microsoft.Office.Core.MsoTriState.msoFalse;
            }

            if (aShape.Width != myShapePosInfo.width)
            {
                aShape.Width = myShapePosInfo.width;
            }
            if (aShape.Height != myShapePosInfo.height)
            {
                aShape.Height = myShapePosInfo.height;
            }
            if (aShape.Top != myShapePosInfo.topPos)
            {
                aShape.Top = myShapePosInfo.topPos;
            }
            if (aShape.Left != myShapePosInfo.leftPos)
            {
                aShape.Left = myShapePosInfo.leftPos;
            }

            aShape.LockAspectRatio = Microsoft.Office.Core.MsoTriState.msoTrue;
        }

        /// <summary>
        /// Method to retrieve the Wrapping styles of any Shape Objects
        /// </summary>
        /// <param name="wrapFormat"></param>
        /// <param name="aShape"></param>
        /// <returns>WrapFormat struct - contains current Wrapping styles</returns>
        internal static WrapFormatPropeties GetWrapFormat(Word.WrapFormat wrapFormat, Word.Shape aShape)
        {
            // Starts from a default WrapFormatPropeties and copies distances, side and type from
            // the shape. Comparing before assigning gives the same result as assigning directly.
            WrapFormatPropeties myWrapProps = new WrapFormatPropeties();

            if (myWrapProps.DistanceBottom != wrapFormat.DistanceBottom)
            {
                myWrapProps.DistanceBottom = wrapFormat.DistanceBottom;
            }
            if (myWrapProps.DistanceLeft != wrapFormat.DistanceLeft)
            {
                myWrapProps.DistanceLeft = wrapFormat.DistanceLeft;
            }
            if (myWrapProps.DistanceRight != wrapFormat.DistanceRight)
            {
                myWrapProps.DistanceRight = wrapFormat.DistanceRight;
            }
            if (myWrapProps.DistanceTop != wrapFormat.DistanceTop)
            {
                myWrapProps.DistanceTop = wrapFormat.DistanceTop;
            }
            if (myWrapProps.Side != wrapFormat.Side)
            {
                myWrapProps.Side = wrapFormat.Side;
            }
            Word.WdWrapType myType = wrapFormat.Type;
            if (myWrapProps.Type != myType)
            {
                myWrapProps.Type = myType;
            }
            if (myType == Word.WdWrapType.wdWrapNone)
            {               // there is a bug/limitation in using this property
                CommonUtil.WriteCompressionMsg("\tSelecting");
                object shpSelected = true;
                aShape.Select(ref shpSelected);
                // For wrap type none, the shape is selected and the Wrap value is read by name
                // from the Format Drawing Object dialog.
                Word.Dialog myDlg = ((Word._Application)aShape.Application).Dialogs.Item(Word.WdWordDialog.wdDialogFormatDrawingObject);
                object myResults = ShapeFunctions.GetPropertyFromDialog(myDlg, "Wrap");
                // The dialog value is parsed as an integer, so a non-numeric result throws
                // FormatException.
                myWrapProps.Wrap = int.Parse(myResults.ToString());
            }
            else if (myType == Word.WdWrapType.wdWrapBehind ||
                        (int)myType == 6)
            {                 //set directly - since this works
                // Behind, and a raw type value of 6, are stored as their integer type value. All
                // other types leave Wrap at its default.
                myWrapProps.Wrap = (int)myType;
            }
            return myWrapProps;
        }

        /// <summary>
        /// Method to set the Wrapping styles of any Shape Objects
        /// </summary>
        /// <param name="wrapFormat"></param>
        /// <param name="wrapFormatProp"></param>
        internal static void SetWrapFormat(Word.WrapFormat wrapFormat, WrapFormatPropeties wrapFormatProp)
        {
            // Distances are written only when the saved value is nonzero and different, so a saved
            // distance of 0 is never applied.
            if (wrapFormatProp.DistanceBottom != 0 && wrapFormat.DistanceBottom != wrapFormatProp.DistanceBottom)
            {
                wrapFormat.DistanceBottom = wrapFormatProp.DistanceBottom;
            }
            if (wrapFormatProp.DistanceLeft != 0 && wrapFormat.DistanceLeft != wrapFormatProp.DistanceLeft)
            {
                wrapFormat.DistanceLeft = wrapFormatProp.DistanceLeft;
            }
            if (wrapFormatProp.DistanceRight != 0 && wrapFormat.DistanceRight != wrapFormatProp.DistanceRight)
            {
                wrapFormat.DistanceRight = wrapFormatProp.DistanceRight;
            }
            if (wrapFormatProp.DistanceTop != 0 && wrapFormat.DistanceTop != wrapFormatProp.DistanceTop)
            {
                wrapFormat.DistanceTop = wrapFormatProp.DistanceTop;
            }
            // && binds tighter than ||. The side is written when it differs and the saved side is
            // wdWrapBoth, or whenever the saved side is largest, left or right.
            if (wrapFormat.Side != wrapFormatProp.Side
                && wrapFormatProp.Side == Word.WdWrapSideType.wdWrapBoth ||
                (wrapFormatProp.Side == Word.WdWrapSideType.wdWrapLargest ||
                wrapFormatProp.Side == Word.WdWrapSideType.wdWrapLeft ||
                wrapFormatProp.Side == Word.WdWrapSideType.wdWrapRight))
            {
                wrapFormat.Side = wrapFormatProp.Side;
            }
            // The types none and behind are not set here; SetZOrder sets the type when the saved
            // Wrap value is 5 or 6.
            if (wrapFormat.Type != wrapFormatProp.Type
                && (wrapFormatProp.Type != Word.WdWrapType.wdWrapNone &&
                        wrapFormatProp.Type != Word.WdWrapType.wdWrapBehind))
            {
                wrapFormat.Type = wrapFormatProp.Type;
            }
        }

        /// <summary>
        /// Method to set the zorder of Wrapping styles of any Shape Objects
        /// </summary>
        /// <param name="myShape">Office Shape object</param>
        /// <param name="myWrapProp">Wrapping styles to apply</param>
        internal static void SetZOrder(Word.Shape myShape, WrapFormatPropeties myWrapProp)
        {
            // there is a bug/limitation in using this property (Setting Forward/Backward)
            if (myWrapProp.Wrap == 5)
            {  // so just set theres if required
                // For Wrap 5, the shape is given wrap type none and side both, and is sent behind
                // the text.
                myShape.WrapFormat.Type = Word.WdWrapType.wdWrapNone;
                myShape.WrapFormat.Side = Word.WdWrapSideType.wdWrapBoth;
                myShape.ZOrder(Microsoft.Office.Core.MsoZOrderCmd.msoSendBehindText);
            }
            else if (myWrapProp.Wrap == 6)
            {
                // For Wrap 6, the same type and side are set, but the shape is brought in front of
                // the text. Any other Wrap value changes nothing.
                myShape.WrapFormat.Type = Word.WdWrapType.wdWrapNone;
                myShape.WrapFormat.Side = Word.WdWrapSideType.wdWrapBoth;
                myShape.ZOrder(Microsoft.Office.Core.MsoZOrderCmd.msoBringInFrontOfText);
            }
        }

        private static bool IsCurrentCompLevelAllowed(int currentLevelShape, CompLevel cLevelCycle)
        {
            if (currentLevelShape != -1 && currentLevelShape <= CompressionConfig.CompressionQuality)
            {
                CommonUtil.WriteCompressionMsg("\tNo Compression needed");
                return false;
            }
            return true;
        }

        private static int GetTagCompressionLevel(Object myShape)
        {
            // get tag
            string strTag = "";
            if (strTag != "")
            {
                return Int32.Parse(strTag);
            }
            else
            {
                return -1;
            }
        }

        /// <summary>
        /// Returns the alternative text, where the source image path is kept. Any object that is
        /// not a Word.Shape is cast to Word.InlineShape.
        /// </summary>
        public static string GetAlternativeText(Object myShape)
        {
            if (myShape is Word.Shape)
            {
                return ((Word.Shape)myShape).AlternativeText;
            }
            else
            {
                return ((Word.InlineShape)myShape).AlternativeText;
            }
        }

        /// <summary>
        /// Returns the full name of the active document of the Word application the shape belongs
        /// to.
        /// </summary>
        public static string GetDocumentNameFromShape(Object myShape)
        {
            if (myShape is Word.Shape)
            {
                Word.Shape s = (Word.Shape)myShape;
                return ((Word._Application)s.Application).ActiveDocument.FullName;
            }
            else
            {
                Word.InlineShape s = (Word.InlineShape)myShape;
                return ((Word._Application)s.Application).ActiveDocument.FullName;
            }
        }

        /// <summary>
        /// A null shape is ignored. COM errors are swallowed, so a refused write leaves the old
        /// text in place.
        /// </summary>
        public static void SetAlternativeText(Object myShape, string altText)
        {
            CommonUtil.WriteCompressionMsg("\tSetting AltText");
            try
            {
                if (myShape != null)
                {
                    if (myShape is Word.Shape)
                    {
                        ((Word.Shape)myShape).AlternativeText = altText;
                    }
                    else
                    {
                        ((Word.InlineShape)myShape).AlternativeText = altText;
                    }
                }
            }
            catch (System.Runtime.InteropServices.COMException)
            {
            }
        }

        /// <summary>
        /// Method to ascertain if a given shape is truly an image shape
        /// </summary>
        /// <param name="aShape">The Office Shape obj to determine if image</param>
        /// <returns>bool</returns>
        internal static bool IsPicture(Word.Shape aShape)
        {
            // Accepts pictures, placeholders, embedded OLE objects, linked pictures, text boxes
            // and autoshapes, then filters them by fill type and by whether PictureFormat can be
            // read. Any other shape type returns false.
            if (aShape.Type == Microsoft.Office.Core.MsoShapeType.msoPicture ||
                aShape.Type == Microsoft.Office.Core.MsoShapeType.msoPlaceholder ||
                aShape.Type == Microsoft.Office.Core.MsoShapeType.msoEmbeddedOLEObject ||
                aShape.Type == Microsoft.Office.Core.MsoShapeType.msoLinkedPicture ||
                aShape.Type == Microsoft.Office.Core.MsoShapeType.msoTextBox ||
                aShape.Type == Microsoft.Office.Core.MsoShapeType.msoAutoShape)
            {

                try
                {
                    if (aShape.Fill.Type == Microsoft.Office.Core.MsoFillType.msoFillPicture)
                    {     // Temp Fix for Cliparts containing Picture Fills
                        // A picture fill that is not visible is replaced in the document by a
                        // hidden solid fill before false is returned. A visible picture fill
                        // returns true, and a textured fill returns false.
                        if (aShape.Fill.Visible != Microsoft.Office.Core.MsoTriState.msoTrue)
                        {
                            aShape.Fill.Solid();
                            aShape.Fill.Visible = Microsoft.Office.Core.MsoTriState.msoFalse;
                            return false;
                        }
                        else
                        {
                            return true;
                        }
                    }
                    else if (aShape.Fill.Type == Microsoft.Office.Core.MsoFillType.msoFillTextured)
                    {
                        return false;
                    }

                }
                catch { }

                // Reading ColorType and Brightness serves as a probe. If either throws an SEH,
                // access or COM exception, the shape is not treated as a picture; other exception
                // types propagate.
                try
                {
                    Microsoft.Office.Core.MsoPictureColorType ct = aShape.PictureFormat.ColorType;
                    float brightness = aShape.PictureFormat.Brightness;
                    return true;
                }
                catch (System.Runtime.InteropServices.SEHException)
                {
                    return false;
                }
                catch (UnauthorizedAccessException)
                {
                    return false;
                }
                catch (System.Runtime.InteropServices.COMException)
                {
                    return false;
                }
            }
            return false;
        }

        internal static bool IsPicture(Word.InlineShape aShape)
        {
            // Inline version: pictures, linked pictures and embedded OLE objects, with the same
            // fill handling and probe as above.
            if (aShape.Type == Word.WdInlineShapeType.wdInlineShapePicture ||
                aShape.Type == Word.WdInlineShapeType.wdInlineShapeLinkedPicture ||
                aShape.Type == Word.WdInlineShapeType.wdInlineShapeEmbeddedOLEObject)
            {
                try
                {
                    if (aShape.Fill.Type == Microsoft.Office.Core.MsoFillType.msoFillPicture)
                    {     // Temp Fix for Cliparts containing Picture Fills
                        if (aShape.Fill.Visible != Microsoft.Office.Core.MsoTriState.msoTrue)
                        {
                            aShape.Fill.Solid();
                            aShape.Fill.Visible = Microsoft.Office.Core.MsoTriState.msoFalse;
                            return false;
                        }
                        else
                        {
                            return true;
                        }
                    }
                    else if (aShape.Fill.Type == Microsoft.Office.Core.MsoFillType.msoFillTextured)
                    {
                        return false;
                    }

                }
                catch { }

                try
                {
                    Microsoft.Office.Core.MsoPictureColorType ct = aShape.PictureFormat.ColorType;
                    float brightness = aShape.PictureFormat.Brightness;
                    return true;
                }
                catch (System.Runtime.InteropServices.SEHException)
                {
                    return false;
                }
                catch (UnauthorizedAccessException)
                {
                    return false;
                }
                catch (System.Runtime.InteropServices.COMException)
                {
                    return false;
                }
            }
            return false;
        }

        /// <summary>
        /// Method to determine if a shape has a valid OLE Type
        /// </summary>
        /// <param name="aShape">Office Shape object</param>
        /// <returns>Bool</returns>
        internal static bool IsValidOLEFormat(Object aShape)
        {   // Reason For these invalid Objects is that there inline or the position get wacked
            // ProgID is preferred, then ClassType. If both are empty, or OLEFormat cannot be read,
            // the shape counts as valid.
            string strOLEType = "";
            try
            {
                if (aShape is Word.Shape)
                {
                    Word.Shape myShape = (Word.Shape)aShape;
                    if (myShape.OLEFormat.ProgID != "")
                    {
                        strOLEType = myShape.OLEFormat.ProgID;
                    }
                    else if (myShape.OLEFormat.ClassType != "")
                    {
                        strOLEType = myShape.OLEFormat.ClassType;
                    }
                    else
                    {
                        return true;
                    }
                }
                else
                {
                    Word.InlineShape myShape = (Word.InlineShape)aShape;
                    if (myShape.OLEFormat.ProgID != "")
                    {
                        strOLEType = myShape.OLEFormat.ProgID;
                    }
                    else if (myShape.OLEFormat.ClassType != "")
                    {
                        strOLEType = myShape.OLEFormat.ClassType;
                    }
                    else
                    {
                        return true;
                    }
                }
            }
            catch
            {   // no OLE info
                return true;
            }
            // The list is built fresh on each call.
            StringCollection shapeOLEAssoc = GetValidShapeOLEFormats();
            foreach (String shapeOLEType in shapeOLEAssoc)
            {
                // The lowercased type only has to contain an entry, so "Some.Image.1" matches
                // through "image". Any type that merely includes an entry's text passes.
                if (strOLEType.ToLower().IndexOf(shapeOLEType) != -1)
                {
                    return true;
                }
            }
            CommonUtil.WriteCompressionMsg("\tHalted - Invalid OLE Type found - " + strOLEType);
            return false;
        }

        /// <summary>
        /// Method to determine if a shape is a grouped shape
        /// </summary>
        /// <param name="aShape">Office Shape object</param>
        /// <returns>Bool</returns>
        internal static bool IsGroupedShape(Word.Shape aShape)
        {
            if (aShape.Type == Microsoft.Office.Core.MsoShapeType.msoGroup)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Method to determine if a shape is a canvas shape
        /// </summary>
        /// <param name="aShape">Office Shape object</param>
        /// <returns>Bool</returns>
        internal static bool IsCanvasShape(Word.Shape aShape)
        {
            if (aShape.Type == Microsoft.Office.Core.MsoShapeType.msoCanvas)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Method to determine if a shape object is cropped
        /// </summary>
        /// <param name="aShape">Object Word.Shape</param>
        /// <returns>Bool</returns>
        internal static bool IsCropped(Object aShape)
        {
            // Any side with a nonzero crop counts, negative values included. An exception while
            // reading PictureFormat returns false.
            if (aShape is Word.Shape)
            {
                Word.Shape myShape = (Word.Shape)aShape;
                try
                {
                    if (myShape.PictureFormat.CropBottom != 0 || myShape.PictureFormat.CropTop != 0 ||
                        myShape.PictureFormat.CropLeft != 0 || myShape.PictureFormat.CropRight != 0)
                    {
                        return true;
                    }
                }
                catch { }
                return false;
            }
            else
            {
                Word.InlineShape myShape = (Word.InlineShape)aShape;
                try
                {
                    if (myShape.PictureFormat.CropBottom != 0 || myShape.PictureFormat.CropTop != 0 ||
                        myShape.PictureFormat.CropLeft != 0 || myShape.PictureFormat.CropRight != 0)
                    {
                        return true;
                    }
                }
                catch { }
                return false;
            }
        }

        /// <summary>
        /// True only when the fill type is a picture. Errors reading Fill return false.
        /// </summary>
        internal static bool IsPicRect(Object aShape)
        {
            try
            {
                if (aShape is Word.Shape)
                {
                    if (((Word.Shape)aShape).Fill.Type == Microsoft.Office.Core.MsoFillType.msoFillPicture)
                    {
                        return true;
                    }
                    return false;
                }
                else
                {
                    if (((Word.InlineShape)aShape).Fill.Type == Microsoft.Office.Core.MsoFillType.msoFillPicture)
                    {
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
            }
            catch { return false; }
        }

        /// <summary>
        /// True only when the text frame's range contains exactly one inline shape. Zero, two or
        /// more, or an error all return false.
        /// </summary>
        public static bool IsTextFrameWithInternal(Word.Shape myShape)
        {
            if (myShape.TextFrame != null)
            {
                try
                {
                    if (myShape.TextFrame.ContainingRange.InlineShapes.Count == 1)
                    {
                        return true;
                    }
                }
                catch { }
            }
            return false;
        }

        /// <summary>
        /// Method to determine if a shapes size is tiny &lt; 10 pt (width/height)
        /// </summary>
        /// <param name="aShape">Office Shape object</param>
        /// <returns>Bool</returns>
        internal static bool IsTinyPicture(Object aShape)
        {
            // Both width and height must be under 10 pt; e.g. an 8 × 50 pt picture is not tiny.
            if (aShape is Word.Shape)
            {
                Word.Shape myShape = (Word.Shape)aShape;
                if (myShape.Width < 10 && myShape.Height < 10)
                {
                    return true;
                }
            }
            else
            {
                Word.InlineShape myShape = (Word.InlineShape)aShape;
                if (myShape.Width < 10 && myShape.Height < 10)
                {
                    return true;
                }
            }
            return false;
        }

        #region GENERIC CHECKS

        /// <summary>
        /// Method to Determine whether to continue for each shape (pre compression)
        /// </summary>
        /// <param name="aShape">Office Shape or InlineShape object to check</param>
        /// <param name="strImagePath">Image path currently stored in the Shape/InlineShape AlternativeText</param>
        internal static void ShapeCompressionContinueChecks(Object aShape, string strImagePath)
        {
            // Checks run in a fixed order, and the first one that fails throws with the image path
            // in the message. Returning normally means the shape may be compressed; CompressImage
            // calls this before loading the bitmap.
            if (HasTransColor(aShape))
            {
                CommonUtil.WriteCompressionMsg("\t Has Trans Colour");
                throw new WRDException(CEngineRecoverableExpType.HasTransColour, "Filename = " + strImagePath);
            }
            if (!IsValidOLEFormat(aShape))
            {
                throw new WRDException(CEngineRecoverableExpType.InvalidOLEType, "Filename = " + strImagePath);
            }
            if (!IsValidWrapFormat(aShape))
            {
                CommonUtil.WriteCompressionMsg("\t Shape Wrapped As Inline");
                throw new WRDException(WRDRecoverableExpType.ShapeWrappedAsInline, "Filename = " + strImagePath);
            }
            // Only floating shapes anchored to a paragraph can fail this check.
            if (!IsPosInfoValid(aShape))
            {
                CommonUtil.WriteCompressionMsg("\t Pos Info Invalid");
                throw new WRDException(WRDRecoverableExpType.ShapePositionInfoInvalid, "Filename = " + strImagePath);
            }
            if (IsRotatedShapeWithPictureFill(aShape))
            {
                CommonUtil.WriteCompressionMsg("\tIs Rotated PicRect");
                throw new WRDException(CEngineRecoverableExpType.RotatedPicRect, "Filename = " + strImagePath);
            }
            if (IsPictureWithPictureFill(aShape))
            {
                CommonUtil.WriteCompressionMsg("\tPicture with Filled Rect");
                throw new WRDException(CEngineRecoverableExpType.PictuteWithFilledPicRect, "Filename = " + strImagePath);
            }
            if (IsTinyPicture(aShape))
            {
                CommonUtil.WriteCompressionMsg("\tTiny Picture");
                throw new WRDException(CEngineRecoverableExpType.TinyPicture, "Filename = " + strImagePath);
            }

            // 2007 Checks
            if (IsInlineWithFill(aShape))
            {
                // These last four checks only apply to inline shapes: each one casts inside a try
                // or tests the type first, so a Word.Shape yields false.
                CommonUtil.WriteCompressionMsg("\t Is Inline with Fill");
                throw new WRDException(WRDRecoverableExpType.InlineWithFill, "Filename = " + strImagePath);
            }
            if (IsInlineWithLineBorder(aShape))
            {
                CommonUtil.WriteCompressionMsg("\t Is Inline With Line Border");
                throw new WRDException(WRDRecoverableExpType.InlineWithLine, "Filename = " + strImagePath);
            }
            if (IsInlinePictureWithShadow(aShape))
            {
                CommonUtil.WriteCompressionMsg("\t Is Pic With Shadow");
                throw new WRDException(CEngineRecoverableExpType.PictureWithShadow, "Filename = " + strImagePath);
            }
            if (IsInlinePictureWithThreeD(aShape))
            {
                CommonUtil.WriteCompressionMsg("\t Is Pic With 3D");
                throw new WRDException(CEngineRecoverableExpType.PictureWith3D, "Filename = " + strImagePath);
            }
        }

        /// <summary>
        /// Method to determine if shapeType Contains Transparency Color
        /// </summary>
        /// <param name="aShape">Office Shape or InlineShape object to check</param>
        /// <returns>Bool</returns>
        internal static bool HasTransColor(Object aShape)
        {
            // Any transparency colour value above 0 stops compression. Errors reading
            // PictureFormat give false.
            try
            {
                if (aShape is Word.Shape)
                {
                    Word.Shape thisShape = (Word.Shape)aShape;
                    if (thisShape.PictureFormat.TransparencyColor > 0)
                    {
                        CommonUtil.WriteCompressionMsg("\tHalted - Failed, Shape has trans colour");
                        return true;
                    }
                }
                else
                {
                    Word.InlineShape thisShape = (Word.InlineShape)aShape;
                    if (thisShape.PictureFormat.TransparencyColor > 0)
                    {
                        CommonUtil.WriteCompressionMsg("\tHalted - Failed, Shape has trans colour");
                        return true;
                    }
                }
            }
            catch { }
            return false;
        }

        /// <summary>
        /// Method to verify that a shps or inlineShape is an OLE shape
        /// </summary>
        /// <param name="aShape">Office Shape or InlineShape object to check</param>
        /// <returns>Bool</returns>
        internal static bool IsOLEShape(Object aShape)
        {
            // An object counts as OLE when reading OLEFormat.ProgID succeeds; the value itself is
            // not examined.
            try
            {
                if (aShape is Word.Shape)
                {
                    Word.Shape myShape = (Word.Shape)aShape;
                    string strCheck = myShape.OLEFormat.ProgID;
                }
                else
                {
                    Word.InlineShape myShape = (Word.InlineShape)aShape;
                    string strCheck = myShape.OLEFormat.ProgID;
                }
                return true;
            }
            catch { }
            return false;
        }

        /// <summary>
        /// Method to determine if the shape is one of the wrapping styles which cant be used
        /// </summary>
        /// <param name="aShape">Office Shape or InlineShape</param>
        /// <returns>bool</returns>
        public static bool IsValidWrapFormat(Object aShape)
        {
            // Only a Word.Shape wrapped inline is rejected. Inline shapes, and shapes whose wrap
            // cannot be read, pass.
            if (aShape is Word.Shape)
            {
                Word.Shape myShape = (Word.Shape)aShape;
                try
                {
                    if (myShape.WrapFormat.Type == Word.WdWrapType.wdWrapInline)
                    {      // not supported, invalid can mess things up
                        return false;
                    }
                }
                catch { return true; }
            }
            return true;
        }

        /// <summary>
        /// Method to determine if the shape has potentionally bad positions info
        /// </summary>
        /// <param name="aShape">Office obj</param>
        /// <returns>bool - is the info a potential problem info</returns>
        private static bool IsPosInfoValid(Object aShape)
        {
            // Only paragraph-relative shapes are checked; a shape anchored any other way is valid.
            if (aShape is Word.Shape)
            {
                Word.Shape curShape = (Word.Shape)aShape;
                if (curShape.RelativeVerticalPosition == Word.WdRelativeVerticalPosition.wdRelativeVerticalPositionParagraph)
                {
                    float fltTop = curShape.Top;
                    // Top is compared as text against three fixed strings, so only a value that
                    // prints exactly as one of them is rejected.
                    switch (fltTop.ToString())
                    {
                        case "-999999":
                            return false;
                        case "-999995":
                            return false;
                        case "-999997":
                            return false;
                        default:
                            break;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Method to determine if a shape obj has a picture fill (looking like a pic, but not one)
        /// </summary>
        /// <param name="aShape">Office Shape or InlineShape object</param>
        /// <returns>Bool</returns>
        internal static bool IsPictureWithPictureFill(Object aShape)
        {
            // For an inline shape, any picture fill counts. Errors while reading the fill give
            // false.
            try
            {
                if (aShape is Word.Shape)
                {
                    Word.Shape myShape = (Word.Shape)aShape;
                    // The second clause adds nothing to the first, since a text box is already not
                    // an autoshape. Any non-autoshape with a picture fill returns true.
                    if ((myShape.Type != Microsoft.Office.Core.MsoShapeType.msoAutoShape || myShape.Type == Microsoft.Office.Core.MsoShapeType.msoTextBox) &&
                        myShape.Fill.Type == Microsoft.Office.Core.MsoFillType.msoFillPicture)
                    {
                        return true;
                    }
                }
                else
                {
                    Word.InlineShape myShape = (Word.InlineShape)aShape;
                    if (myShape.Fill.Type == Microsoft.Office.Core.MsoFillType.msoFillPicture)
                    {
                        return true;
                    }
                }
            }
            catch { }
            return false;
        }

        /// <summary>
        /// Method to determine if a shape is a rotated shape with a pic fill
        /// </summary>
        /// <param name="aShape">Office Shape or InlineShape object</param>
        /// <returns>Bool</returns>
        internal static bool IsRotatedShapeWithPictureFill(Object aShape)
        {
            // Only a Word.Shape can match: it needs a visible picture fill and any rotation other
            // than 0 degrees, so 0.5 degrees already halts.
            Word.FillFormat myFillFormat = null;
            float fltDegree = 0f;
            try
            {
                if (aShape is Word.Shape)
                {
                    myFillFormat = ((Word.Shape)aShape).Fill;
                    fltDegree = ((Word.Shape)aShape).Rotation;
                    if (myFillFormat.Type == Microsoft.Office.Core.MsoFillType.msoFillPicture &&
                        myFillFormat.Visible == Microsoft.Office.Core.MsoTriState.msoTrue && fltDegree != 0)
                    {
                        return true;
                    }
                }
            }
            catch { }
            return false;
        }

        /// <summary>
        /// Method to determine if an inline shape has a visible fill
        /// </summary>
        /// <param name="aShape">InlineShape Obj</param>
        /// <returns>Bool</returns>
        private static bool IsInlineWithFill(Object aShape)
        {
            // For a Word.Shape the cast throws and the catch returns false, so only inline shapes
            // with a visible fill return true.
            try
            {
                Word.InlineShape myShape = (Word.InlineShape)aShape;
                if (myShape.Fill.Visible == Microsoft.Office.Core.MsoTriState.msoTrue)
                {
                    return true;
                }
            }
            catch { }
            return false;
        }

        /// <summary>
        /// Method to determine if an inline shape has a border
        /// </summary>
        /// <param name="aShape">InlineShape Obj</param>
        /// <returns>Bool</returns>
        private static bool IsInlineWithLineBorder(Object aShape)
        {
            // Same pattern as IsInlineWithFill, testing the line's visibility instead of the
            // fill's.
            try
            {
                Word.InlineShape myShape = (Word.InlineShape)aShape;
                if (myShape.Line.Visible == Microsoft.Office.Core.MsoTriState.msoTrue)
                {
                    return true;
                }
            }
            catch { }
            return false;
        }

        /// <summary>
        /// Method to determine if an inline picture has a visible 3D effect (Word 2007 and above)
        /// </summary>
        /// <param name="aShape"></param>
        /// <returns></returns>
        internal static bool IsInlinePictureWithThreeD(Object aShape)
        {
            // Applies only to inline shapes on Word 2007 or later. A null ThreeD object or any
            // error gives false.
            try
            {
                if (aShape is Word.InlineShape)
                {
                    if (CompressionConfig.fltWRDVersionNumber >= WRDCompInterface.WORD_2007_VERSION)
                    {
                        Word.InlineShape ilsShape = (Word.InlineShape)aShape;
                        // ThreeD and its Visible value are read by name through
                        // CommonUtil.GetPropertyFromObject rather than through typed members.
                        Object objThreeD = CommonUtil.GetPropertyFromObject(ilsShape, "ThreeD");
                        if (objThreeD != null)
                        {
                            Microsoft.Office.Core.MsoTriState objVisible = (Microsoft.Office.Core.MsoTriState)CommonUtil.GetPropertyFromObject(objThreeD, "Visible");
                            if (objVisible == Microsoft.Office.Core.MsoTriState.msoTrue)
                            {
                                return true;
                            }
                        }
                    }
                }
            }
            catch { }
            return false;
        }

        /// <summary>
        /// Method to determine if an inline picture has a visible shadow (Word 2007 and above)
        /// </summary>
        /// <param name="aShape"></param>
        /// <returns></returns>
        internal static bool IsInlinePictureWithShadow(Object aShape)
        {
            // Same pattern as IsInlinePictureWithThreeD, using the Shadow property.
            try
            {
                if (aShape is Word.InlineShape)
                {
                    if (CompressionConfig.fltWRDVersionNumber >= WRDCompInterface.WORD_2007_VERSION)
                    {
                        Word.InlineShape ilsShape = (Word.InlineShape)aShape;
                        Object objShadow = CommonUtil.GetPropertyFromObject(ilsShape, "Shadow");
                        if (objShadow != null)
                        {
                            Microsoft.Office.Core.MsoTriState objVisible = (Microsoft.Office.Core.MsoTriState)CommonUtil.GetPropertyFromObject(objShadow, "Visible");
                            if (objVisible == Microsoft.Office.Core.MsoTriState.msoTrue)
                            {
                                return true;
                            }
                        }
                    }
                }
            }
            catch { }
            return false;
        }
        #endregion

        #region SHAPE_COMPRESSION_ATTRIB

        /// <summary>
        /// Method to Add the image path to the shapes/inlineShapes AltText
        /// </summary>
        /// <param name="objShape">Office Shape or InlineShape</param>
        /// <param name="strImagePath">Path to image stored on disk</param>
        internal static void AddTagInfo(Object objShape, string strImagePath)
        {
            // Writes the path into the alternative text, where GetTagInfo and GetAlternativeText
            // read it back. Objects of any other type are ignored.
            if (objShape is Word.Shape)
            {
                Word.Shape myShape = ((Word.Shape)objShape);
                myShape.AlternativeText = strImagePath;
            }
            else if (objShape is Word.InlineShape)
            {
                Word.InlineShape myShape = ((Word.InlineShape)objShape);
                myShape.AlternativeText = strImagePath;
            }
        }

        /// <summary>
        /// Method to Get the image path to the shapes/inlineShapes AltText
        /// </summary>
        /// <param name="objShape">Office Shape or InlineShape</param>
        /// <returns>path to image stored on disk</returns>
        internal static string GetTagInfo(Object objShape)
        {
            // Any object that is not a Word.Shape is cast to Word.InlineShape.
            if (objShape is Word.Shape)
            {
                Word.Shape myShape = ((Word.Shape)objShape);
                return myShape.AlternativeText;
            }
            else
            {
                Word.InlineShape myShape = ((Word.InlineShape)objShape);
                return myShape.AlternativeText;
            }
        }

        #endregion

        #region DIALOG_HOOKS
        /// <summary>
        /// Dialog fields such as CropLeft or ScaleX are read by name through Type.InvokeMember,
        /// which on a COM object is late-bound through IDispatch. An unknown name throws.
        /// </summary>
        public static Object GetPropertyFromDialog(Word.Dialog dlg, string memberName)
        {
            Type info = dlg.GetType();
            return info.InvokeMember(memberName,
                BindingFlags.GetProperty | BindingFlags.Instance | BindingFlags.Public,
                null, dlg, null);
        }

        /// <summary>
        /// The args array is passed as the property's new value or values, with only the
        /// SetProperty binding flag.
        /// </summary>
        public static Object SetPropertyFromDialog(Word.Dialog dlg, string memberName, Object[] args)
        {
            Type info = dlg.GetType();
            return info.InvokeMember(memberName, BindingFlags.SetProperty, null, dlg, args);
        }

        /// <summary>
        /// A single string is wrapped in a one-element array; ScaleInlineShape uses it to pass
        /// values such as "10%".
        /// </summary>
        public static object SetPropertyFromDialog(Word.Dialog dlg, string memberName, string strValue)
        {
            Type type = dlg.GetType();
            return type.InvokeMember(memberName, BindingFlags.SetProperty, null, dlg, new object[] { strValue });
        }
        #endregion

        /// <summary>
        /// Method to get a collection of shape OLE Types that are valid to be shape sapi
        /// </summary>
        /// <returns>StringCollection</returns>
        internal static StringCollection GetValidShapeOLEFormats()
        {
            // All entries are lowercase so they can match the lowercased type string in
            // IsValidOLEFormat.
            StringCollection shapeOLEFormats = new StringCollection();
            shapeOLEFormats.Add("msphotoed");
            shapeOLEFormats.Add("photosuite.image");
            shapeOLEFormats.Add("clipart");
            shapeOLEFormats.Add("photo");
            shapeOLEFormats.Add("image");
            shapeOLEFormats.Add("paint");
            shapeOLEFormats.Add("pbrush");
            shapeOLEFormats.Add("unknown");
            shapeOLEFormats.Add("picture");
            shapeOLEFormats.Add("powerpoint");
            shapeOLEFormats.Add("word.document");
            shapeOLEFormats.Add("acroexch");
            shapeOLEFormats.Add("cdraw");
            shapeOLEFormats.Add("coreldraw");
            shapeOLEFormats.Add("cad");
            shapeOLEFormats.Add("drawing");
            shapeOLEFormats.Add("staticdib");
            return shapeOLEFormats;
        }

        /// <summary>
        /// Method to retrieve an office shape object from a passed in specific collect, given the shape's ID
        /// </summary>
        /// <param name="myObj">Shape info</param>
        /// <param name="originalShapesCollection">collection to search through</param>
        /// <returns>Office Shape</returns>
        internal static Word.Shape FindShapeFromCollection(ShapeObject myObj, Object originalShapesCollection)
        {
            // Uses the stored shape if it still responds. Otherwise the given collection is
            // searched by ID, and a null result throws.
            Word.Shape shapeObj = null;
            try
            {
                // Reading Name is a probe: it throws for a deleted COM object, which sends control
                // to the ID search.
                string myName = myObj.myShape.Name;  // check shape not already deleted
                shapeObj = myObj.myShape;
            }
            catch
            {
                if (originalShapesCollection is Word.Shapes)
                {
                    Word.Shapes aryShapes = (Word.Shapes)originalShapesCollection;
                    foreach (Word.Shape thisShape in aryShapes)
                    {
                        // Every match is visited and the last one wins. Collections other than
                        // Shapes or ShapeRange leave the result null.
                        if (thisShape.ID == myObj.ID)
                        {
                            shapeObj = thisShape;
                        }
                    }
                }
                else if (originalShapesCollection is Word.ShapeRange)
                {
                    Word.ShapeRange aryShapes = (Word.ShapeRange)originalShapesCollection;
                    foreach (Word.Shape thisShape in aryShapes)
                    {
                        if (thisShape.ID == myObj.ID)
                        {
                            shapeObj = thisShape;
                        }
                    }
                }
            }
            if (shapeObj == null)
            {
                throw new Exception("Shape not found in collection");
            }
            return shapeObj;
        }

        /// <summary>
        /// Method to retrieve an office Inlineshape object from a passed in specific collect, given the InlineShpe's ID
        /// </summary>
        /// <param name="myISObj">InlineShape info</param>
        /// <returns>Office InlineShape</returns>
        public static Word.InlineShape FindInlineShapeFromCollection(InlineShapeObject myISObj)
        {
            // Same approach for inline shapes: the alternative text is read as a probe, and if
            // that fails the stored collection is searched.
            Word.InlineShape shapeObj = null;
            try
            {
                shapeObj = myISObj.myShape;  // check shape not already deleted
                string myName = shapeObj.AlternativeText;  // check shape not already deleted
                return shapeObj;
            }
            catch
            {
                foreach (Word.InlineShape thisShape in myISObj.aryInlineShapeCol)
                {
                    // Returns the first inline shape whose alternative text equals
                    // strShapeRangeStartID. If none matches, the exception below is thrown.
                    if (thisShape.AlternativeText == myISObj.strShapeRangeStartID)
                    {
                        return thisShape;
                    }
                }
                throw new Exception("InlineShape not found in collection");
            }
        }

        #endregion

    }
}
