/*
 * Compresses picture content on slides and masters. CompressImage reads the stored image path from
 * a shape's tags, rejects unsuitable shapes, skips shapes already tagged at this quality or a
 * lower one, and works out a target pixel size with ScaleShape or ScalePicRect. InsertNewImage
 * then hands the bitmap to ICL. The result is used in one of three ways: the original shape is
 * kept, the picture fill is refilled in place, or the shape is deleted and re-added as a new
 * picture, with GetShapeVitals and SetShapeVitals carrying its formatting, animations and actions
 * across. All steps share the static CompressionConfig, whose TempFolder and ImageCount name the
 * temporary output files and whose CompressionQuality, CompressionLevel and OutputImageDPI drive
 * the ICL settings.
 */
using System;
using System.Collections;
using System.Collections.Specialized;
using System.Drawing;
using System.Runtime.InteropServices;
using System.IO;

using PowerPoint = Microsoft.Office.Interop.PowerPoint;
using Office = Microsoft.Office.Core;

using JaltaTia.PPTCompLibrary.Globals;
using JaltaTia.CommonLibrary.GUI.Util;
using JaltaTia.CommonLibrary;
using JaltaTia.ICL;

using Helpers = JaltaTia.CommonLibrary;
using CompEngineUtil = JaltaTia.CommonLibrary.CompEngineUtil;

namespace JaltaTia.PPTCompLibrary.Compression
{
    /// <summary>
    /// This class handles the compressing and return of the shape in its compress state
    /// </summary>
    internal class ShapeFunctions
    {
        /// <summary>
        /// This the main function of the compressor. It handles all the image compressing and logic.
        /// </summary>
        /// <param name="aShape"></param>
        /// <param name="shapeCollection"></param>
        /// <returns></returns>
        internal static PowerPoint.Shape CompressImage(PowerPoint.Shape aShape,
                                                       PowerPoint.Shapes shapeCollection)
        {
            // Stays null until InsertNewImage returns. The skip branch below returns the caller's
            // own shape instead.
            PowerPoint.Shape newShape = null;

            // This is the path that AddTagInfo stored under the same "ImagePath" key. It is the
            // only source of image data here; the picture inside the shape is never read.
            string strImagePath = aShape.Tags.Item("ImagePath");

            //Checks to determined if shape kill be compressed, if not throw a exception to stop furthur compressing.
            ShapeCompressionContinueChecks(aShape, strImagePath);

            //Check if current compression is acceptable to the compression level given
            if (IsCurrentCompLevelAllowed(GetTagCompressionLevel(aShape), CompressionConfig.CompressionLevel))
            {
                //Pass the file path to the image manipulator.
                string strOriginalImage = strImagePath;

                // Every progress line goes through WriteCompressionMsg with a leading tab, so a
                // log shows one indented block per shape.
                Helpers.CommonUtil.WriteCompressionMsg("\tLoading Image...");           
                // A load failure is not treated as an error here. A null bitmap is carried on and
                // handled below and in InsertNewImage.
                Bitmap newOriginalBitmap = JaltaTia.ICL.ICL.LoadImageFromFile(strOriginalImage);
                Helpers.CommonUtil.WriteCompressionMsg("\tLoaded");

                // Determine resize 
                ResizeInfo picResizeInfo = new ResizeInfo();
                // No bitmap means there is nothing to measure. An empty NewSize makes
                // InsertNewImage skip ICL and keep the original shape, unless the shape is an OLE
                // object.
                if (Object.ReferenceEquals(newOriginalBitmap, null))
                {
                    Helpers.CommonUtil.WriteCompressionMsg("\tICL - Uncompressable");
                    picResizeInfo.NewSize = Rectangle.Empty.Size;
                }
                else if (!IsPicRect(aShape))
                {
                    // An ordinary picture is measured on a temporary duplicate. The ResizeInfo
                    // that comes back also carries a crop rectangle when the picture is cropped.
                    Helpers.CommonUtil.WriteCompressionMsg("\tScaling_Normal");
                    picResizeInfo = ScaleShape(aShape, newOriginalBitmap, Helpers.CommonImage.GetFileExt(strImagePath));
                }
                else
                {
                    // A shape filled with a picture only gets a target size. Its fill is later
                    // replaced as a whole, so no crop rectangle is needed.
                    Helpers.CommonUtil.WriteCompressionMsg("\tScaling_PicRect");
                    picResizeInfo.NewSize = ScalePicRect(aShape, newOriginalBitmap);
                }

                // The size is logged before insertion. A width and height of 0 mean ICL will not
                // be called.
                Helpers.CommonUtil.WriteCompressionMsg("\tScaled (" + picResizeInfo.NewSize.Width + "," + picResizeInfo.NewSize.Height + ") ");

                // The shape returned may be a brand-new object: for ordinary pictures aShape has
                // been deleted by then, so callers must keep using the returned reference. The
                // bitmap stays alive until this call returns because ICL.Process reads it.
                newShape = InsertNewImage(aShape, shapeCollection, newOriginalBitmap, strOriginalImage, picResizeInfo);
                // Disposal is only needed when loading succeeded; the null case holds nothing to
                // release.
                if (!Object.ReferenceEquals(newOriginalBitmap, null))
                    newOriginalBitmap.Dispose();

                // ImageCount goes into the temporary output file names built by CommonUtil, so
                // raising it after each image gives the next image its own file.
                CompressionConfig.ImageCount++;
                // The tag is written even when the original was kept. A later run at the same or a
                // higher quality value then takes the skip branch, because
                // IsCurrentCompLevelAllowed returns false for any stored level at or below the
                // current quality.
                SetTagCompressionLevel(newShape, CompressionConfig.CompressionQuality);

                return newShape;
            }
            else
            {
                // Skipped: the stored level is already at or below the current quality. The image
                // is not loaded and the same shape object goes back to the caller.
                return aShape;
            }

        }

        /// <summary>
        /// Recompresses a slide or master background whose fill is a picture, from an image file
        /// the caller supplies, as a JPEG of unchanged pixel size. The fill is replaced only when
        /// ICL reports a new output. Fills of any other type are left alone, with no message.
        /// </summary>
        internal static void CompressBackground(PowerPoint.ShapeRange slideBack, String strOriginalImagePath)
        {
            //Check that its visible
            if (slideBack.Fill.Type == Microsoft.Office.Core.MsoFillType.msoFillPicture)
            {

                // On version 12 and above, the ShapeRange overload of GetTagCompressionLevel
                // always returns -1, so this check never blocks a background there. Below version
                // 12 it works as it does for shapes.
                if (strOriginalImagePath != "" && IsCurrentCompLevelAllowed(GetTagCompressionLevel(slideBack), CompressionConfig.CompressionLevel))
                {
                    // The background path in this method never calls ScaleBackground. The image
                    // keeps its own dimensions, because Resize is set to an empty size below.
                    Helpers.CommonUtil.WriteCompressionMsg("\r\nBackground");
                    // Unlike the shape path, alpha channels and extra frames are dropped here. A
                    // background is always written out as a single flat JPEG.
                    JaltaTia.ICL.ProcessArgs procArgs = new JaltaTia.ICL.ProcessArgs();
                    procArgs.CompressionQuality = CompressionConfig.CompressionQuality;
                    procArgs.ImageFormat = JaltaTia.ICL.ImageFormatEnum.Jpeg;
                    procArgs.IsLossless = false;
                    procArgs.PreserveAlphaChannel = false;
                    procArgs.PreserveMultiFrameImage = false;
                    // With PreserveOriginalIfSmaller, ICL can decide that the original should
                    // stay. It reports that through IsOriginal, which the branch below checks.
                    procArgs.PreserveOriginalIfSmaller = true;
                    procArgs.Resize = Rectangle.Empty.Size;
                    // The DPI value is whatever CompressionConfig holds at this point.
                    // ScalePicRect and ScaleBackground set it to 72 as a side effect.
                    procArgs.ImageDPI = CompressionConfig.OutputImageDPI;
                    procArgs.AddWatermark = AppBase.IsTrialVersion;

                    ResultArgs resultArgs = new ResultArgs();
                    // The background file name is built from the same TempFolder and ImageCount as
                    // shape images, with a separate builder, so it cannot clash with the shape
                    // output file made for the same count.
                    string strOutputImagePath = CommonUtil.BuildOutBackGroundString(CompressionConfig.TempFolder, ImageType.JPEG, CompressionConfig.ImageCount);

                    // This overload takes a file path rather than a bitmap and fills resultArgs
                    // through an out parameter. The object created above is therefore replaced.
                    JaltaTia.ICL.ICL.Process(CompressionConfig.TempFolder, strOriginalImagePath, strOutputImagePath, ref procArgs, out resultArgs);

                    if (!resultArgs.IsOriginal)
                    {
                        // The fill is reset to solid before the compressed file is applied as its
                        // picture.
                        slideBack.Fill.Solid();
                        slideBack.Fill.UserPicture(resultArgs.OutputFilename);
                        // The message is written after UserPicture has returned, so it only
                        // appears when the refill succeeded.
                        Helpers.CommonUtil.WriteCompressionMsg("\tInserting Comp");
                    }
                    else
                    {
                        Helpers.CommonUtil.WriteCompressionMsg("\tLeaving Original");
                    }
                    // The tag and the counter are updated whether or not the fill was replaced. A
                    // background left as original is still marked as processed at this quality.
                    SetTagCompressionLevel(slideBack, CompressionConfig.CompressionQuality);
                    CompressionConfig.ImageCount++;
                    
                }
                else
                {
                    // This is reached both for an empty path and when the level check rejects the
                    // background, so the message does not tell the two cases apart.
                    Helpers.CommonUtil.WriteCompressionMsg("\r\nEmpty Background Tag");
                }
            }
        }

        /// <summary>
        ///  This functions inserts the new image once it has been compressed
        /// </summary>
        /// <param name="aShape"></param>
        /// <param name="shapeCollection"></param>
        /// <param name="origImage"></param>
        /// <param name="strOriginalImage"></param>
        /// <param name="picResizeInfo"></param>
        /// <returns></returns>
        private static PowerPoint.Shape InsertNewImage(PowerPoint.Shape aShape,
                                                       PowerPoint.Shapes shapeCollection,
                                                       Bitmap origImage, string strOriginalImage,
                                                       ResizeInfo picResizeInfo)
        {
            // Runs ICL when there is a bitmap and a non-empty target size. Then it keeps the
            // original, refills a picture-filled shape, or replaces an ordinary picture with a new
            // one. The shape it returns is the one that remains on the slide.
            Helpers.CommonUtil.WriteCompressionMsg("\tOptimising...");

            // Set only when the bitmap failed to load. Together with an empty NewSize, it routes
            // the call to the no-ICL branch.
            bool blFailedCreateImage = false;
            //Original image could not be loaded
            if (Object.ReferenceEquals(origImage, null))
            {
                blFailedCreateImage = true;
            }

            // Filled by ICL.Process through ref. In the else branch it is filled by hand so that
            // the code after it reads one shape of result either way.
            ResultArgs resultArgs = new ResultArgs();

            //Call the Image Compression Library only if it's a normal shape or a picRect with a resizing
            if(!blFailedCreateImage && picResizeInfo.NewSize != Rectangle.Empty.Size)
            {
                // Built from the same counter CompressImage raises after each image, so each shape
                // writes to its own JPEG in the temp folder.
                string strOutputImagePath = CommonUtil.BuildOutString(CompressionConfig.TempFolder, ImageType.JPEG, CompressionConfig.ImageCount);

                //Building new Output object
                JaltaTia.ICL.ProcessArgs procArgs = new JaltaTia.ICL.ProcessArgs();
                procArgs.CompressionQuality = CompressionConfig.CompressionQuality;
                procArgs.ImageFormat = JaltaTia.ICL.ImageFormatEnum.Jpeg;
                procArgs.IsLossless = false;
                // Unlike backgrounds, alpha and multi-frame data are kept for shape images.
                procArgs.PreserveAlphaChannel = true;
                procArgs.PreserveMultiFrameImage = true;
                procArgs.PreserveOriginalIfSmaller = true;
                // Resize is the pixel size from ScaleShape or ScalePicRect. Cropping is the region
                // ScaleShape computed for cropped pictures; for other shapes it is left at the
                // default ResizeInfo value.
                procArgs.Resize = picResizeInfo.NewSize;
                procArgs.Cropping = picResizeInfo.UnCroppedRegion;
                procArgs.ImageDPI = CompressionConfig.OutputImageDPI;
                procArgs.AddWatermark = AppBase.IsTrialVersion;

                //Compress
                JaltaTia.ICL.ICL.ResizeMethod = 1;
                // ResizeMethod is a static setting on ICL, so it is set before every call. ICL
                // reports failure through ErrorException on the result rather than by throwing.
                JaltaTia.ICL.ICL.Process(CompressionConfig.TempFolder, origImage, strOriginalImage, strOutputImagePath, ref procArgs, ref resultArgs);

                // An ICL failure becomes a recoverable PPTException carrying the source path. The
                // shape has not been touched yet at this point.
                if (resultArgs.ErrorException != null)
                {
                    //ICL Error Occurred
                    throw new JaltaTia.PPTCompLibrary.Globals.PPTException(CompEngineUtil.CEngineRecoverableExpType.ICLFailed, resultArgs.ErrorException, "ImageFile = " + strOriginalImage);
                }
            }
            else
            {
                // No compression ran, so the result says "original" and points at the source file.
                // For a non-OLE shape this keeps the shape as it is. An OLE shape is still swapped
                // for a picture of that source file.
                resultArgs.IsOriginal = true;
                resultArgs.Cropped = false;
                resultArgs.OutputFilename = strOriginalImage;           
            }
            
            //Insert the compressed picture into the correct shape collection
            PowerPoint.Shape tempNewShape = null;

            string strNewImageFilename = "";
            // An OLE object is always replaced with a plain picture, even when the compressed file
            // is no larger. Only non-OLE shapes can come out of here unchanged.
            if (resultArgs.IsOriginal && !IsOLEShape(aShape))
            {
                Helpers.CommonUtil.WriteCompressionMsg("\tLeaving Original");
                tempNewShape = aShape;
            }
            else
            {
                // Checked before anything on the slide is changed. A missing output raises a
                // recoverable exception and leaves the shape intact.
                if (!System.IO.File.Exists(resultArgs.OutputFilename))
                {
                    throw new PPTException(CompEngineUtil.CEngineRecoverableExpType.OutputImageDoesntExist, resultArgs.OutputFilename);
                }

                strNewImageFilename = resultArgs.OutputFilename;
                    
                // Reduction is the percentage ICL reports for this output.
                Helpers.CommonUtil.WriteCompressionMsg("\tOptimised - Ratio : " + resultArgs.Reduction.ToString() + "%");

                // Shapes with a picture fill are refilled in place. Every other picture is deleted
                // and re-added from the new file.
                if (!IsPicRect(aShape))
                {
                    //Record the properties of the shape that we are about to replace.
                    Helpers.CommonUtil.WriteCompressionMsg("\tGetVitals");
                    // Must run before Delete. It records position and size, moves the shape's
                    // animation effects onto a temporary rectangle, and copies action settings,
                    // line, picture format, name, rotation and visibility. When ICL cropped the
                    // pixels, it also zeroes the crop on this shape first.
                    ShapeProperties currentSettings = GetShapeVitals(aShape, shapeCollection, resultArgs);

                    bool blPickedUp = false;
                    try
                    {
                        // PickUp copies the shape's formatting so that Apply can paste it onto the
                        // new picture. The flag makes sure Apply only runs when the pick-up
                        // worked.
                        aShape.PickUp();
                        blPickedUp = true;
                    }
                    catch { }

                    try
                    {
                        // This makes the old shape's formatting the default for new shapes.
                        // Failures are ignored, as with PickUp.
                        aShape.SetShapesDefaultProperties();
                    }
                    catch { }

                    Helpers.CommonUtil.WriteCompressionMsg("\tInserting");

                    // From this point aShape is a deleted object. The new picture is embedded, not
                    // linked: LinkToFile is false and SaveWithDocument is true. It is placed at
                    // the recorded left, top, width and height.
                    aShape.Delete();
                    tempNewShape = shapeCollection.AddPicture(strNewImageFilename,
                                            Office.MsoTriState.msoFalse,
                                            Office.MsoTriState.msoTrue,
                                            currentSettings.PosInfo.leftPos,
                                            currentSettings.PosInfo.topPos,
                                            currentSettings.PosInfo.width,
                                            currentSettings.PosInfo.height);

                    Helpers.CommonUtil.WriteCompressionMsg("\tSetVitals");

                    // Restores the recorded properties onto the new picture and moves the cloned
                    // animations from the temporary rectangle onto it. After this the temporary
                    // rectangle holds no effects and is deleted below.
                    SetShapeVitals(tempNewShape, currentSettings);

                    // Apply runs after SetShapeVitals, so the picked-up formatting is the last
                    // thing written to the new picture.
                    if (blPickedUp)
                    {
                        try
                        {
                            // Failures here are ignored. The new picture keeps whatever
                            // SetShapeVitals gave it.
                            tempNewShape.Apply();
                        }
                        catch { }
                    }

                    //Clean up our clones.
                    if (!Object.ReferenceEquals(currentSettings.TempShape, null))
                        currentSettings.TempShape.Delete();
                }
                else
                {
                    //If the image was inside a PicRect - Fill the PicRect with the new image.

                    Helpers.CommonUtil.WriteCompressionMsg("\tFilling Shape");

                    // The fill is reset to a solid background scheme colour before the picture is
                    // applied, so nothing of the old fill type carries over.
                    aShape.Fill.Solid();
                    aShape.Fill.ForeColor.SchemeColor = PowerPoint.PpColorSchemeIndex.ppBackground;
                    
                    // Rotation is cleared while the fill picture is set and put back afterwards. A
                    // shape with no rotation is never written to.
                    float fltRotation = 0;

                    if (aShape.Rotation != 0)
                    {
                        fltRotation = aShape.Rotation;
                        aShape.Rotation = 0;
                    }
                    try
                    {
                        // The file is normally used straight from the ICL output path, or from the
                        // source path when ICL did not run.
                        aShape.Fill.UserPicture(strNewImageFilename);
                    }
                    catch (Exception)
                    {
                        // When filling from the temp path fails, a copy in the temp folder, over
                        // any earlier one, is used instead. GC.Collect runs first, so any released
                        // handles on the file are finalised before the copy.
                        Helpers.CommonUtil.WriteCompressionMsg("\tFill Failed : " + strNewImageFilename);
                        GC.Collect();
                        string strPPTImg = CompressionConfig.TempFolder + "\\temp.jpg";
                        File.Copy(strNewImageFilename, strPPTImg, true);
                        aShape.Fill.UserPicture(strPPTImg);
                        // The copy is removed once UserPicture has returned. If this second fill
                        // also throws, the exception leaves the method with the rotation still at
                        // 0.
                        File.Delete(strPPTImg); 
                    }
                    // The aspect ratio is locked after filling, so later resizing in PowerPoint
                    // keeps the picture's proportions.
                    aShape.LockAspectRatio = Office.MsoTriState.msoTrue;

                    if (fltRotation != 0)
                        aShape.Rotation = fltRotation;

                    // A refilled shape is the same object that was passed in, so its tags,
                    // animations and actions stay with it without being copied.
                    tempNewShape = aShape;
                } 
            }

            // This is either the untouched or refilled aShape, or the newly added picture.
            return tempNewShape;
        }

        #region Resizing

        /// <summary>
        /// Returns the pixel size ICL should produce for an ordinary picture and, when the picture
        /// is cropped, the pixel rectangle to keep. It scales a duplicate of the shape to 100% to
        /// learn the image's native size in points, turns that into pixels with the image's
        /// horizontal DPI, and compares it against the shape's displayed size. The duplicate is
        /// deleted on both return paths.
        /// </summary>
        private static ResizeInfo ScaleShape(PowerPoint.Shape aShapeToScale, Image origImage, 
                                             Helpers.ImageType myImageType)
        {
            ResizeInfo shapeResizeInfo = new ResizeInfo();
            // A ResizeInfo built here always has IsEmpty false. An invalid full size is signalled
            // by an empty NewSize instead.
            shapeResizeInfo.IsEmpty = false;

            //Record this value so we can check if we are cropped.
            bool blCropped = IsCropped(aShapeToScale);
            // These stay 0 for uncropped pictures, so the crop rectangle below is only built when
            // blCropped is true.
            float fltCropBottom = 0;
            float fltCropTop = 0;
            float fltCropRight = 0;
            float fltCropLeft = 0;

            PowerPoint.Shape tmpShape = null;

            if (blCropped)
            {
                //Handling Cropping

                //Fix any negative cropping so that the shape does not resize and get moved out of place.
                ChangeShapeDimIfNegCrop(aShapeToScale);

                // All measuring happens on a duplicate, so the original shape's size is not
                // changed by the scaling below. ChangeShapeDimIfNegCrop, however, has already
                // written to the original.
                tmpShape = aShapeToScale.Duplicate().Item(1);

                //Get the position of the shape.
                GetShapePosition(tmpShape);

                //Getting croppings
                fltCropBottom = tmpShape.PictureFormat.CropBottom;
                // These crop amounts are in points and are read before being cleared on the
                // duplicate.
                fltCropTop = tmpShape.PictureFormat.CropTop;
                fltCropRight = tmpShape.PictureFormat.CropRight;
                fltCropLeft = tmpShape.PictureFormat.CropLeft;

                //Removing Cropping
                tmpShape.PictureFormat.CropBottom = 0;
                // The crop is removed from the duplicate so that scaling to 100% measures the
                // whole image, not just its visible part.
                tmpShape.PictureFormat.CropTop = 0;
                tmpShape.PictureFormat.CropRight = 0;
                tmpShape.PictureFormat.CropLeft = 0;
            }
            else
            {
                tmpShape = aShapeToScale.Duplicate().Item(1);
                GetShapePosition(tmpShape);
            }

            // The numbered messages mark progress through the scaling steps in the log.
            Helpers.CommonUtil.WriteCompressionMsg("\t1");

            //Get the DPI of the image. This is required for resizing
            int intOriginalImageDPI = (int)origImage.HorizontalResolution;

            // Native size in points, which becomes available after the duplicate has been scaled
            // to 100%.
            float origImageWidth, origImageHeight;
            float finalImageWidth, finalImageHeight;
            
            //Record the original dimensions.
            float origPPTShapeWidth = tmpShape.Width;
            // This is the shape's displayed size in points, recorded before the duplicate is
            // scaled.
            float origPPTShapeHeight = tmpShape.Height;

            //Enlarge the shape            
            tmpShape.LockAspectRatio = Office.MsoTriState.msoFalse;

            // With RelativeToOriginalSize true, a factor of 1 returns the duplicate to the
            // picture's native size. Below version 12, height is scaled again after width, and any
            // failure propagates. From version 12 on, a failure falls back to pixels × 72 / DPI;
            // for example, 800 px at 96 DPI gives 600 pt.
            if (CompressionConfig.fltPPTVersionNumber < 12f)
            {
                tmpShape.ScaleHeight(1, Office.MsoTriState.msoTrue, Office.MsoScaleFrom.msoScaleFromTopLeft);
                tmpShape.ScaleWidth(1, Office.MsoTriState.msoTrue, Office.MsoScaleFrom.msoScaleFromTopLeft);
                //Double Checked Scaling
                tmpShape.ScaleHeight(1, Office.MsoTriState.msoTrue, Office.MsoScaleFrom.msoScaleFromTopLeft);
            }
            else
            {
                try
                {
                    tmpShape.ScaleHeight(1, Office.MsoTriState.msoTrue, Office.MsoScaleFrom.msoScaleFromTopLeft);
                    tmpShape.ScaleWidth(1, Office.MsoTriState.msoTrue, Office.MsoScaleFrom.msoScaleFromTopLeft);
                }
                catch
                {
                    // This fallback only runs when the Scale calls throw. It uses the loaded
                    // bitmap's own pixel count and DPI.
                    tmpShape.Width = origImage.Width * (72f / intOriginalImageDPI);
                    tmpShape.Height = origImage.Height * (72f / intOriginalImageDPI);
                }
            }
            // After this point the duplicate measures the full, uncropped image at native size.
            Helpers.CommonUtil.WriteCompressionMsg("\t2");

            //Record the new dimensions.
            origImageWidth = tmpShape.Width;
            // origImageWidth and origImageHeight are in points at native size, so they differ from
            // the bitmap's pixel counts whenever the DPI is not 72.
            origImageHeight = tmpShape.Height;

            //Get the ratios.
            float fltEnlarge_ratioW_dec, fltEnlarge_ratioH_dec;
            // Shows how many times larger the shape is drawn than its native size, rounded to two
            // places. For example, a 400 pt wide shape over a native width of 200 pt gives 2.
            fltEnlarge_ratioW_dec = (float)Math.Round(origPPTShapeWidth / origImageWidth, 2);
            fltEnlarge_ratioH_dec = (float)Math.Round(origPPTShapeHeight / origImageHeight, 2);

            // A shape drawn more than 350 times its native size in either direction is taken as a
            // bad measurement. The empty NewSize makes InsertNewImage keep the original without
            // calling ICL.
            if (fltEnlarge_ratioW_dec > 350 || fltEnlarge_ratioH_dec > 350)
            {
                Helpers.CommonUtil.WriteCompressionMsg("\tInvalid Full Size");
                CleanUpScaling(tmpShape);
                shapeResizeInfo.NewSize = Rectangle.Empty.Size;
                return shapeResizeInfo;
                
            }

            //Size of the full image in pixels relative to the enlarged shape.
            float fltDPIRatio = intOriginalImageDPI / 72f;
            // Points become pixels at the image's DPI. For example, 400 pt at 96 DPI is 400 ×
            // 1.333 ≈ 533.33 px.
            float fltFullImageWidth = origImageWidth * fltDPIRatio;
            float fltFullImageHeight = origImageHeight * fltDPIRatio;

            //Ratio of the PowerPoint shape to the full image.
            float fltShapeRatioWidth = (float)Math.Round(origPPTShapeWidth / fltFullImageWidth, 2);
            // Displayed points per full-image pixel, rounded to two places. A small value means
            // the image has far more pixels than the shape shows.
            float fltShapeRatioHeight = (float)Math.Round(origPPTShapeHeight / fltFullImageHeight, 2);

            finalImageWidth = 0;
            finalImageHeight = 0;

            //Now check the ratios against our thresholds.
            float fltThreshHold = GetScalingThreshold(CompressionConfig.CompressionLevel);
            // The reciprocal of the threshold: Normal 0.6 gives about 1.667, Medium 0.75 gives
            // about 1.333, and Optimum 1 gives 1.
            float fltAdditionalBoost = 1 / fltThreshHold;

            // Both ratios must be below the threshold. Example at Normal: a 150 × 90 pt shape over
            // a native 400 × 300 pt, 96 DPI image gives a full size of 533.33 × 400 px and ratios
            // 0.28 and about 0.22. The target then becomes 150/0.6 = 250 by 90/0.6 = 150 px, well
            // below the full pixel size.
            if (fltShapeRatioWidth < fltThreshHold && fltShapeRatioHeight < fltThreshHold)
            {
                //We have a very small image relative to the slide, so to avoid massive amounts of
                //compression artifacting, dynamically enlarge the target image.
                finalImageWidth = origPPTShapeWidth * fltAdditionalBoost;
                finalImageHeight = origPPTShapeHeight * fltAdditionalBoost;
            }
            else
            {
                // If either ratio reaches the threshold, the full native pixel size is kept. The
                // scaling factors below are then exactly 1.
                finalImageWidth = fltFullImageWidth;
                finalImageHeight = fltFullImageHeight;
            }

            if (blCropped)
            {
                Helpers.CommonUtil.WriteCompressionMsg("\tCropping");

                float fltActulScalingFactor_Width, fltActulScalingFactor_Height;
                // The fraction of the full pixel size that the output will have. It is used to
                // carry the point-based crops into output pixels.
                fltActulScalingFactor_Width = finalImageWidth / fltFullImageWidth;
                fltActulScalingFactor_Height = finalImageHeight / fltFullImageHeight;

                int intCroppedWidth, intCroppedHeight;
                int intCroppedTop, intCroppedLeft;

                // The crop offset is converted from points to full-image pixels, then scaled to
                // the output. In the example above, a 10 pt left crop gives 10 × 1.333 × 0.46875 ≈
                // 6.25, which rounds to 6 px.
                intCroppedLeft = (int)Math.Round(fltCropLeft * fltDPIRatio * fltActulScalingFactor_Width);

                intCroppedTop = (int)Math.Round(fltCropTop * fltDPIRatio * fltActulScalingFactor_Height);

                // The visible width is the full width minus both side crops, all in full-image
                // pixels, and is then scaled. The height below is worked out the same way from the
                // top and bottom crops.
                intCroppedWidth = (int)Math.Round((fltFullImageWidth - (fltCropLeft * fltDPIRatio + fltCropRight * fltDPIRatio))
                                                    * fltActulScalingFactor_Width);

                intCroppedHeight = (int)Math.Round((fltFullImageHeight - (fltCropTop * fltDPIRatio + fltCropBottom * fltDPIRatio))
                                                    * fltActulScalingFactor_Height);

                // Passed to ICL as Cropping. When ICL reports Cropped, GetPictureFormat clears the
                // crop on the shape, so the crop is not applied twice.
                shapeResizeInfo.UnCroppedRegion = new Rectangle(intCroppedLeft, intCroppedTop, intCroppedWidth, intCroppedHeight);
            }

            // Math.Round with no mode rounds halves to even, and the int cast that follows has no
            // fraction left to drop.
            finalImageWidth = (float)Math.Round(finalImageWidth);
            finalImageHeight = (float)Math.Round(finalImageHeight);

            shapeResizeInfo.NewSize = new System.Drawing.Size((int)finalImageWidth, (int)finalImageHeight);

            Helpers.CommonUtil.WriteCompressionMsg("\tScaled (" + shapeResizeInfo.NewSize.Width + ", " + shapeResizeInfo.NewSize.Height + ")");

            // Deletes the duplicate. It is the last use of tmpShape on this path, as on the early
            // return above.
            CleanUpScaling(tmpShape);
            return shapeResizeInfo;
        }

        /// <summary>
        /// Deletes whatever shape it is given. Callers in this code pass only the scaling
        /// duplicate.
        /// </summary>
        private static void CleanUpScaling(PowerPoint.Shape aShape)
        {
            //Delete the enlarged image.
            aShape.Delete();
        }

        /// <summary>
        /// Works out a background pixel size by comparing the slide size in points with the image's
        /// pixel count. It sets OutputImageDPI to 72 as a side effect. Example at Normal: a 720 ×
        /// 540 pt slide with a 2000 × 1500 px image gives ratios of 0.36, both below 0.6, so the
        /// size becomes 720/0.6 = 1200 by 540/0.6 = 900.
        /// </summary>
        private static Size ScaleBackground(string strOriginalImagePath, PowerPoint.ShapeRange slideBack, PowerPoint.Presentation currentPres)
        {
            //Loading the image scaling it
            Image background = CommonImage.OpenImage(strOriginalImagePath);

            //Setting the DPI
            CompressionConfig.OutputImageDPI = 72;

            //Getting the width, height and ratio of the images width and height
            float fltBackGroundWidth = background.Width;
            float fltBackGroundHeight = background.Height;

            //Setting the current dimensions of slide
            float fltPPTSlideWidth = currentPres.PageSetup.SlideWidth; //Canvas Size
            float fltPPTSlideHeight = currentPres.PageSetup.SlideHeight;

            //Canaculating the ratio of the slide to the picture (Slide/Picture) 
            float fltRatioBackGroundWidth = fltPPTSlideWidth / fltBackGroundWidth;
            // Slide points per image pixel. The smaller the value, the more pixels the image has
            // compared with the slide.
            float fltRatioBackGroundHeight = fltPPTSlideHeight / fltBackGroundHeight;

            float fltRatioThreshold = GetScalingThreshold(CompressionConfig.CompressionLevel);
            float fltRatioInverted = 1 / fltRatioThreshold;

            //NewBackWidth = Background.Width * (1 / Minimum) -- This is done as a precaution incase the image is stretched.
            float fltNewBackgroundWidth = 0, fltNewBackgroundHeight = 0;

            // Both ratios must be under the threshold. Then the target is the slide size divided
            // by the threshold, which is smaller than the image whenever this branch is taken.
            if (fltRatioBackGroundWidth < fltRatioThreshold && fltRatioBackGroundHeight < fltRatioThreshold)
            {
                //We have a very small background relative to the slide, so to avoid massive amounts of
                //compression artifacting, dynamically enlarge the target image.
                fltNewBackgroundWidth = fltPPTSlideWidth * fltRatioInverted;
                fltNewBackgroundHeight = fltPPTSlideHeight * fltRatioInverted;
            }
            else
            {
                //We are the correct size, no acceptable overstretching.
                fltNewBackgroundWidth = fltBackGroundWidth;
                fltNewBackgroundHeight = fltBackGroundHeight;
            }

            // After rounding to two places, the int cast below drops the remaining fraction. For
            // example, 1199.996 becomes 1200.00 and then 1200.
            fltNewBackgroundWidth = (float)Math.Round(fltNewBackgroundWidth, 2);
            fltNewBackgroundHeight = (float)Math.Round(fltNewBackgroundHeight, 2);

            return new Size((int)fltNewBackgroundWidth, (int)fltNewBackgroundHeight);
        }

        /// <summary>
        /// It determines what the new PicRect size should be and how the image should be resized to achieve it
        /// </summary>
        /// <param name="aShape"></param>
        /// <param name="origImage"></param>
        /// <returns></returns>
        private static Size ScalePicRect(PowerPoint.Shape aShape, Image origImage)
        {
            // Compares the shape's size in points with the fill image's pixel count. In the reduce
            // case, only the width is taken from the shape; the height follows the image's own
            // aspect ratio. Example at Normal: a 300 × 200 pt shape with a 2000 × 1000 px image
            // gives ratios 0.15 and 0.2, so the width becomes 300/0.6 = 500 and the height 500 ×
            // 0.5 = 250.
            float fltPPTPicRectWidth, fltPPTPicRectHeight;
            float fltImageHorRes, fltOriginalImageWidth, fltOriginalImageHeight;
            float fltPicRectRatioWidth, fltPicRectRatioHeight;
            float fltNewFilledPicRectWidth, fltNewFilledPicRectHeight;
            float fltSclaing_Ratio_Threshold;

            fltImageHorRes = origImage.HorizontalResolution;

            fltPPTPicRectWidth = aShape.Width;
            fltPPTPicRectHeight = aShape.Height;

            //Record the ORIGINAL image dimensions.
            float fltPicRectRatio = 0;
            // These are raw pixel counts. No DPI conversion is applied in this method, unlike
            // ScaleShape.
            fltOriginalImageWidth = origImage.Width;
            fltOriginalImageHeight = origImage.Height;

            //Work out the new width
            fltPicRectRatio = fltOriginalImageHeight / fltOriginalImageWidth;

            //If the picture has resised very small relataive to the PicRect. We will need to resize in
            //PowerPoint after the compresion process anyway
            //Work out the picture ratio
            fltPicRectRatioWidth = (float)Math.Round((fltPPTPicRectWidth / fltOriginalImageWidth), 2);
            // Shape points per image pixel, rounded to two places.
            fltPicRectRatioHeight = (float)Math.Round((fltPPTPicRectHeight / fltOriginalImageHeight), 2);

            fltNewFilledPicRectWidth = 0;
            fltNewFilledPicRectHeight = 0;

            fltSclaing_Ratio_Threshold = GetScalingThreshold(CompressionConfig.CompressionLevel);
            // The reciprocal of the threshold. At Optimum, with a threshold of 1, the target width
            // equals the shape width in points.
            float fltInverted = 1 / fltSclaing_Ratio_Threshold;


            // Both ratios must be below the threshold for the image to be reduced. Otherwise it
            // keeps its pixel size.
            if (fltPicRectRatioWidth < fltSclaing_Ratio_Threshold && fltPicRectRatioHeight < fltSclaing_Ratio_Threshold)
            {
                //We have a very small image relative to the picrect, so to avoid massive amounts of
                //compression artifacting, dynamically enlarge the target image.
                fltNewFilledPicRectWidth = fltPPTPicRectWidth * fltInverted;
                // The height is derived from the new width and the image's height-to-width ratio,
                // so the image is not stretched to the shape's own proportions.
                fltNewFilledPicRectHeight = fltNewFilledPicRectWidth * fltPicRectRatio;
            }
            else
            {
                //We are the correct size, no acceptable overstretching.
                fltNewFilledPicRectWidth = fltOriginalImageWidth;
                // In this branch the image keeps its own pixel size.
                fltNewFilledPicRectHeight = fltOriginalImageHeight;
            }

            // This sets the shared DPI that InsertNewImage then passes to ICL for this shape and
            // for any image processed after it.
            CompressionConfig.OutputImageDPI = 72;

            // Halves are rounded to even before the int cast.
            fltNewFilledPicRectWidth = (float)Math.Round(fltNewFilledPicRectWidth);
            fltNewFilledPicRectHeight = (float)Math.Round(fltNewFilledPicRectHeight);

            return new Size((int)fltNewFilledPicRectWidth, (int)fltNewFilledPicRectHeight);
        }
        #endregion

        /// <summary>
        /// Loops through the collection of spaces till we find the one we're looking for.
        /// </summary>
        /// <param name="myObj"></param>
        /// <param name="shapeCollection"></param>
        /// <returns></returns>
        internal static PowerPoint.Shape FindShapeFromCollection(ShapeObject myObj, PowerPoint.Shapes shapeCollection)
        {
            // Reading Name checks whether the stored reference still points to a live shape. If
            // the read throws, the collection is searched by the saved Id instead. When several
            // shapes share that Id, the last one found wins.
            PowerPoint.Shape foundShape = null;
            try
            {
                string myName = myObj.myShape.Name;
                foundShape = myObj.myShape;
            }
            catch
            {
                // The loop does not stop at the first match, so the last matching shape in
                // collection order is used.
                foreach (PowerPoint.Shape singleShape in shapeCollection)
                {
                    if (singleShape.Id == myObj.ID)
                    {
                        foundShape = singleShape;
                    }
                }
            }

            // If ThrowAndLogIfRequired returns without throwing, null is returned to the caller.
            if (Object.ReferenceEquals(foundShape, null))
            {
                PPTException theError = new PPTException(PPTRecoverableExpType.ShapeNotFoundInCollection, "ID = " + myObj.ID);
                theError.ThrowAndLogIfRequired();
            }
            return foundShape;
        }

        /// <summary>
        /// Negative crop values are set to 0 on the shape passed in. ScaleShape calls this on the
        /// original shape before duplicating it, so the original is changed too.
        /// </summary>
        private static void ChangeShapeDimIfNegCrop(PowerPoint.Shape aShape)
        {
            //Fix any negative cropping.
            if (aShape.PictureFormat.CropBottom < 0)
                aShape.PictureFormat.CropBottom = 0;
            if (aShape.PictureFormat.CropTop < 0)
                aShape.PictureFormat.CropTop = 0;
            if (aShape.PictureFormat.CropRight < 0)
                aShape.PictureFormat.CropRight = 0;
            if (aShape.PictureFormat.CropLeft < 0)
                aShape.PictureFormat.CropLeft = 0;
        }

        /// <summary>
        /// Maps the compression level to the ratio below which ScaleShape, ScalePicRect and
        /// ScaleBackground shrink the target to display size divided by this value. Levels not
        /// listed give 0.
        /// </summary>
        private static float GetScalingThreshold(Helpers.CompLevel cmpLevel)
        {
            float returnValue = 0f;
            switch (cmpLevel)
            {
                case Helpers.CompLevel.C_Normal:
                    returnValue = .6f;
                    break;
                case Helpers.CompLevel.C_Medium:
                    returnValue = .75f;
                    break;
                case Helpers.CompLevel.C_Optimum:
                    returnValue = 1f;
                    break;
            }
            return returnValue;
        }

        /// <summary>
        /// Gives a per-level factor that falls as the level rises: 0.35 for Normal, 0.2 for Medium
        /// and 0 for Optimum. Levels not listed also give 0.
        /// </summary>
        private static float GetScalingFactor(Helpers.CompLevel cmpLevel)
        {
            float returnValue = 0f;
            switch (cmpLevel)
            {
                case Helpers.CompLevel.C_Normal:
                    returnValue = .35f;
                    break;
                case Helpers.CompLevel.C_Medium:
                    returnValue = .2f;
                    break;
                case Helpers.CompLevel.C_Optimum:
                    returnValue = 0f;
                    break;
            }
            return returnValue;
        }


        #region Shape Vitals

        /// <summary>
        /// Records everything needed to rebuild a replaced picture. It must be called before the
        /// shape is deleted. The temporary rectangle is placed at −150, −150 with a side of 100, so
        /// it sits entirely above and to the left of the slide and carries the cloned animations
        /// while the original is deleted.
        /// </summary>
        public static ShapeProperties GetShapeVitals(PowerPoint.Shape aShape, PowerPoint.Shapes shapeCollection, ResultArgs myResultArgs)
        {
            ShapeProperties shapeProps = new ShapeProperties();
            shapeProps.PosInfo = GetShapePosition(aShape);
            //Adding a temporary shape to the slide that is used as a dummy object to which we re-attach the copied animations
            shapeProps.TempShape = shapeCollection.AddShape(Office.MsoAutoShapeType.msoShapeRectangle, -150, -150, 100, 100);
            // The clones target TempShape, so they survive the deletion of aShape. SetClonedEffect
            // later moves them onto the new picture.
            shapeProps.AnimationEffects = GetClonedEffects(aShape, shapeCollection, shapeProps.TempShape);
            shapeProps.ActionProperties = GetActionSettings(aShape);
            shapeProps.AlternativeText = aShape.AlternativeText;
            shapeProps.Line = GetLineFormat(aShape.Line);
            shapeProps.Name = aShape.Name;
            shapeProps.Rotation = aShape.Rotation;
            // When ICL has cropped the pixels, this also zeroes the crop on aShape, so the crops
            // recorded here are then 0.
            shapeProps.PictureFormat = GetPictureFormat(aShape.PictureFormat, myResultArgs);
            shapeProps.Visible = aShape.Visible;
            return shapeProps;

        }

        /// <summary>
        /// The grouped variant records fewer properties: no line, picture format or action
        /// settings. Its temporary rectangle sits at 0, 0, on the slide, until SetGroupedVitals
        /// deletes it.
        /// </summary>
        public static ShapeProperties GetGroupedVitals(PowerPoint.Shape aShape, PowerPoint.Shapes shapeCollection)
        {
            ShapeProperties shapeProps = new ShapeProperties();
            shapeProps.PosInfo = GetShapePosition(aShape);
            shapeProps.TempShape = shapeCollection.AddShape(Office.MsoAutoShapeType.msoShapeRectangle, 0, 0, 100, 100);
            shapeProps.AnimationEffects = GetClonedEffects(aShape, shapeCollection, shapeProps.TempShape);
            shapeProps.AlternativeText = aShape.AlternativeText;
            shapeProps.Name = aShape.Name;
            shapeProps.Rotation = aShape.Rotation;
            shapeProps.Visible = aShape.Visible;
            return shapeProps;

        }

        /// <summary>
        /// Order matters: the aspect lock is released so that picture format and position can set
        /// width and height independently. It is locked again before the name, rotation and
        /// visibility are written. Effects and actions come last. An exception from SetLineFormat's
        /// colour writes is not caught here.
        /// </summary>
        public static void SetShapeVitals(PowerPoint.Shape aShape, ShapeProperties currentSettings)
        {
            SetLineFormat(aShape.Line, currentSettings.Line);

            // Without this, setting the width could also change the height, so the recorded size
            // would not be reproduced.
            aShape.LockAspectRatio = Microsoft.Office.Core.MsoTriState.msoFalse;

            SetPictureFormat(aShape.PictureFormat, currentSettings.PictureFormat);

            // SetShapePosition also locks the aspect ratio on its own at the end; the line below
            // repeats that.
            SetShapePosition(aShape, currentSettings.PosInfo);

            aShape.LockAspectRatio = Microsoft.Office.Core.MsoTriState.msoTrue;

            // Each property has its own try, so a failure on one does not stop the rest from being
            // restored.
            try { aShape.AlternativeText = currentSettings.AlternativeText; }
            catch { }
            try { aShape.Name = currentSettings.Name; }
            catch { }
            try { aShape.Rotation = currentSettings.Rotation; }
            catch { }
            try { aShape.Visible = currentSettings.Visible; }
            catch { }

            // Moves the cloned effects from the temporary rectangle onto the new shape.
            // InsertNewImage deletes the temporary rectangle afterwards.
            SetClonedEffect(aShape, currentSettings.AnimationEffects);

            // Action settings are written only when GetActionSettings marked them as Populated.
            SetActionSettings(aShape, currentSettings.ActionProperties);

        }

        /// <summary>
        /// Unlike SetShapeVitals, this deletes the temporary rectangle itself, so TempShape must be
        /// set. The effects are moved off it first.
        /// </summary>
        public static void SetGroupedVitals(PowerPoint.Shape aShape, ShapeProperties currentSettings)
        {

            SetClonedEffect(aShape, currentSettings.AnimationEffects);

            currentSettings.TempShape.Delete();

            try { aShape.AlternativeText = currentSettings.AlternativeText; }
            catch { }
            try { aShape.Name = currentSettings.Name; }
            catch { }
            try { aShape.Visible = currentSettings.Visible; }
            catch { }

        }

        /// <summary>
        /// Copies the older per-shape AnimationSettings into an AnimationProperties. Properties
        /// that can throw are each wrapped so that one failure leaves that field at its default.
        /// The unwrapped reads propagate their exceptions.
        /// </summary>
        private static AnimationProperties GetAnimationSettings2000(PowerPoint.AnimationSettings shapeAnim)
        {
            AnimationProperties animProps = new AnimationProperties();

            try
            {
                animProps.AdvanceMode = shapeAnim.AdvanceMode;
            }
            catch
            {
                // Not used in PowerPoint 2000's computer
            }
            // AdvanceTime, AfterEffect and the Animate flags are read without a guard, so a
            // failure here ends the whole copy.
            animProps.AdvanceTime = shapeAnim.AdvanceTime;

            animProps.AfterEffect = shapeAnim.AfterEffect;
            animProps.Animate = shapeAnim.Animate;
            animProps.AnimateBackground = shapeAnim.AnimateBackground;
            animProps.AnimateTextInReverse = shapeAnim.AnimateTextInReverse;

            try
            {
                animProps.AnimationOrder = shapeAnim.AnimationOrder;
            }
            catch
            {
                // Not used in PowerPoint 2000's computer
            }

            try
            {
                animProps.ChartUnitEffect = shapeAnim.ChartUnitEffect;
            }
            catch
            {
                // ChartUnitEffect only used with charts -- even then test indicated it wasn't.
            }

            animProps.EntryEffect = shapeAnim.EntryEffect;
            animProps.TextLevelEffect = shapeAnim.TextLevelEffect;
            animProps.TextUnitEffect = shapeAnim.TextUnitEffect;

            try
            {
                animProps.DimColor_RGB = shapeAnim.DimColor.RGB;
                animProps.DimColor_SchemeColor = shapeAnim.DimColor.SchemeColor;
            }
            catch
            {
                // Not used in PowerPoint 2000's computer
            }
            try
            {
                // GetPlaySettings guards each field itself. This outer try also covers the
                // PlaySettings property throwing.
                animProps.PlaySettings = GetPlaySettings(shapeAnim.PlaySettings);
            }
            catch
            {
                // Not used in PowerPoint 2000's computer
            }

            return animProps;

        }

        /// <summary>
        /// PlaySettings are restored first, with the saved Animate value deciding which of them are
        /// written. The unguarded setters further down propagate exceptions to the caller.
        /// </summary>
        private static void SetAnimationSettings2000(PowerPoint.AnimationSettings shapeAnim, AnimationProperties animSettings)
        {
            try
            {
                // Animate is passed from the saved settings because SetPlaySettings writes most
                // play fields only when it is msoTrue.
                SetPlaySettings(shapeAnim.PlaySettings, animSettings.PlaySettings, animSettings.Animate);
            }
            catch { }
            try { shapeAnim.EntryEffect = animSettings.EntryEffect; }
            catch { }
            try { shapeAnim.TextLevelEffect = animSettings.TextLevelEffect; }
            catch { }
            try { shapeAnim.TextUnitEffect = animSettings.TextUnitEffect; }
            catch { }
            try
            {
                shapeAnim.DimColor.RGB = animSettings.DimColor_RGB;
                shapeAnim.DimColor.SchemeColor = animSettings.DimColor_SchemeColor;
            }
            catch { }
            try
            {
                shapeAnim.AdvanceMode = animSettings.AdvanceMode;
            }
            catch { }
            // These five are written without guards, unlike the rest.
            shapeAnim.AdvanceTime = animSettings.AdvanceTime;
            shapeAnim.AfterEffect = animSettings.AfterEffect;
            shapeAnim.Animate = animSettings.Animate;
            shapeAnim.AnimateBackground = animSettings.AnimateBackground;
            shapeAnim.AnimateTextInReverse = animSettings.AnimateTextInReverse;
            try { shapeAnim.AnimationOrder = animSettings.AnimationOrder; }
            catch { }
            try { shapeAnim.ChartUnitEffect = animSettings.ChartUnitEffect; }
            catch { }
        }

        /// <summary>
        /// Moves a shape's animations onto tempShape. Each effect in the main sequence and in every
        /// interactive sequence that targets aShape's Id is cloned to the end of its sequence,
        /// retargeted to tempShape, and moved right after the original so that order is kept. A
        /// parent that is neither a slide nor a master returns null, which SetClonedEffect treats
        /// as nothing to restore.
        /// </summary>
        public static ArrayList GetClonedEffects(PowerPoint.Shape aShape, PowerPoint.Shapes shapeCollection, PowerPoint.Shape tempShape)
        {
            PowerPoint.Sequence copyFromSequence = null;
            PowerPoint.Sequences interactiveSequences = null;

            if (shapeCollection.Parent is PowerPoint.Slide)
            {
                // For a slide, any failure reading the timeline leaves both sequences null and the
                // result empty. For a master, only COM exceptions are caught.
                PowerPoint.Slide parent = (PowerPoint.Slide)shapeCollection.Parent;
                try
                {
                    copyFromSequence = parent.TimeLine.MainSequence;
                    interactiveSequences = parent.TimeLine.InteractiveSequences;
                }
                catch { }
            }
            else if (shapeCollection.Parent is PowerPoint.Master)
            {
                PowerPoint.Master parent = (PowerPoint.Master)shapeCollection.Parent;
                try
                {
                    copyFromSequence = parent.TimeLine.MainSequence;
                    interactiveSequences = parent.TimeLine.InteractiveSequences;
                }
                catch (System.Runtime.InteropServices.COMException)
                {
                    // Win XP / win 7 24-bit primary display setting issue.
                }
            }
            else
            {
                // Shapes whose collection belongs to neither a slide nor a master have no timeline
                // to copy from.
                return null;
            }

            ArrayList animEffects = new ArrayList();

            PowerPoint.Effect mappedEffect;

            // A null sequence is skipped, so the list returned may be empty but is never null past
            // this point.
            if (copyFromSequence != null)
            {
                foreach (PowerPoint.Effect singleEffect in copyFromSequence)
                {
                    if (singleEffect.Shape != null &&
                        singleEffect.Shape.Id == aShape.Id)
                    {
                        // Clone with −1 appends the copy at the end. MoveAfter then puts it
                        // directly behind the effect it copies.
                        mappedEffect = copyFromSequence.Clone(singleEffect, -1);
                        mappedEffect.Shape = tempShape;
                        mappedEffect.MoveAfter(singleEffect);

                        animEffects.Add(mappedEffect);
                    }
                }
            }

            if (interactiveSequences != null)
            {
                foreach (PowerPoint.Sequence singleSeqence in interactiveSequences)
                {
                    // Sequence items are 1-based, hence i + 1.
                    for (int i = 0; i < singleSeqence.Count; i++)
                    {
                        //alter the id. 
                        PowerPoint.Effect currEffect = singleSeqence.Item(i + 1);
                        if (currEffect.Shape != null && currEffect.Shape.Id == aShape.Id)
                        {
                            PowerPoint.Effect interactiveEffect = singleSeqence.Clone(currEffect, -1);
                            interactiveEffect.Shape = tempShape;
                            // Interactive effects are started by a trigger shape. It is also
                            // pointed at tempShape so the trigger survives the deletion of aShape.
                            interactiveEffect.Timing.TriggerShape = tempShape;

                            interactiveEffect.MoveAfter(currEffect);

                            animEffects.Add(interactiveEffect);
                        }
                    }
                }
            }

            // The effects are returned in the order they were found: main sequence first, then
            // each interactive sequence.
            return animEffects;

        }

        /// <summary>
        /// Will re-attach the animations for the shape from the animEffects object.
        /// </summary>
        /// <param name="newShape"></param>
        /// <param name="aryClonedEffects"></param>

        public static void SetClonedEffect(PowerPoint.Shape newShape, ArrayList aryClonedEffects)
        {
            // Null lists and null shapes are ignored. Each effect is read once through DisplayName
            // as a probe, and effects that throw are skipped, so a stale effect does not stop the
            // others.
            if (aryClonedEffects != null &&
                !Object.ReferenceEquals(newShape, null))
            {
                foreach (PowerPoint.Effect animEffect in aryClonedEffects)
                {
                    if (!Object.ReferenceEquals(animEffect, null))
                    {
                        try
                        {
                            string myName = animEffect.DisplayName;
                        }
                        catch
                        {
                            continue;
                        }

                        if (!Object.ReferenceEquals(animEffect.Shape, null))
                        {
                            // The effect is retargeted from the temporary rectangle to the new
                            // shape.
                            animEffect.Shape = newShape;

                            //Some appear that if the Effect is tiggerd via this enity. It needs to be alted as well. 
                            if (!Object.ReferenceEquals(animEffect.Timing, null) && !Object.ReferenceEquals(animEffect.Timing.TriggerShape, null) && !Object.ReferenceEquals(animEffect.Shape, null))
                            {
                                // Any effect that has a trigger shape gets the new shape as its
                                // trigger, because Shape was reassigned just above.
                                animEffect.Timing.TriggerShape = animEffect.Shape;
                            }
                        }
                    }
                }
            }
        }



        /// <summary>
        /// Reads the mouse-click and mouse-over actions. For shapes on a master, it first checks
        /// that the master's Design can be read, and below version 12 also that ActionSettings can
        /// be read. If either check fails, it returns with Populated false, so SetActionSettings
        /// writes nothing.
        /// </summary>
        private static ActionSettingsProperties GetActionSettings(PowerPoint.Shape myShape)
        {
            ActionSettingsProperties myActionSettings = new ActionSettingsProperties();

            //Check if it is a group or something else because powerpoint master doesn't have that property
            //The action settings would be set on the slide or it would be inherited from the originalshape
            if (myShape.Parent is PowerPoint.Master)
            {
                PowerPoint.Master oMaster = (PowerPoint.Master)myShape.Parent;

                try
                {
                    PowerPoint.Design oParent = oMaster.Design;
                    string myName = oParent.Name;
                }
                catch
                {
                    //This shape isn't inside a slide or grouped in another shape, so we can't have action settings.
                    myActionSettings.Populated = false;
                    return myActionSettings;
                }

                if (CompressionConfig.fltPPTVersionNumber < 12)
                {
                    //If this isn't in a grouped shape, it won't contain an ActionSettings object.
                    //diagrams also don't have these objects.
                    try
                    {
                        PowerPoint.ActionSettings oTester = myShape.ActionSettings;
                    }
                    catch
                    {
                        //This shape isn't inside a slide or grouped in another shape, so we can't have action settings.
                        myActionSettings.Populated = false;
                        return myActionSettings;
                    }
                }

            }

            // Shapes that do not sit on a master reach this point with no probe, so a failure here
            // propagates to GetShapeVitals.
            PowerPoint.ActionSettings shapeSettings = myShape.ActionSettings;

            // Mouse Click Activation
            PowerPoint.ActionSetting shapeSetting = shapeSettings.Item(PowerPoint.PpMouseActivation.ppMouseClick);
            if (shapeSetting != null)
            {
                // Each activation is copied field by field into a separate record.
                myActionSettings.MouseClick = GetActionSetting(shapeSetting);
            }

            // Mouse Over Activation
            shapeSetting = shapeSettings.Item(PowerPoint.PpMouseActivation.ppMouseOver);
            if (shapeSetting != null)
            {
                myActionSettings.MouseOver = GetActionSetting(shapeSetting);
            }

            //We're fine!
            myActionSettings.Populated = true;

            // Populated true means both activations were read, or skipped where the item was null.
            return myActionSettings;
        }
        /// <summary>
        /// Does nothing when Populated is false. Otherwise it writes the two saved activations onto
        /// the same activation slots of the target shape.
        /// </summary>
        private static void SetActionSettings(PowerPoint.Shape aShape, ActionSettingsProperties actionSettingsProp)
        {
            if (actionSettingsProp.Populated)
            {
                PowerPoint.ActionSettings shapeSettings = aShape.ActionSettings;

                // Mouse Click Activation
                PowerPoint.ActionSetting shapeSetting = shapeSettings.Item(PowerPoint.PpMouseActivation.ppMouseClick);
                if (shapeSetting != null)
                {
                    SetActionSetting(shapeSetting, actionSettingsProp.MouseClick);
                }

                // Mouse Over Activation
                shapeSetting = shapeSettings.Item(PowerPoint.PpMouseActivation.ppMouseOver);
                if (shapeSetting != null)
                {
                    SetActionSetting(shapeSetting, actionSettingsProp.MouseOver);
                }
            }
        }

        /// <summary>
        /// Every field is read in its own try, so a setting without a hyperlink or sound keeps the
        /// defaults for those fields.
        /// </summary>
        private static ActionSettingProperties GetActionSetting(PowerPoint.ActionSetting mySetting)
        {
            ActionSettingProperties myActionSetting = new ActionSettingProperties();

            try { myActionSetting.Action = mySetting.Action; }
            catch { }
            try { myActionSetting.ActionVerb = mySetting.ActionVerb; }
            catch { }
            try { myActionSetting.AnimateAction = mySetting.AnimateAction; }
            catch { }
            try { myActionSetting.ShowAndReturn = mySetting.ShowAndReturn; }
            catch { }

            // Hyperlink fields are read through the setting's Hyperlink object. A failure on one
            // leaves the others unaffected.
            try { myActionSetting.HyperlinkAddress = mySetting.Hyperlink.Address; }
            catch { }
            try { myActionSetting.EmailSubject = mySetting.Hyperlink.EmailSubject; }
            catch { }
            try { myActionSetting.HyperlinkScreenTip = mySetting.Hyperlink.ScreenTip; }
            catch { }
            try { myActionSetting.HyperlinkShowAndReturn = mySetting.Hyperlink.ShowAndReturn; }
            catch { }
            try { myActionSetting.HyperlinkSubAddress = mySetting.Hyperlink.SubAddress; }
            catch { }
            try { myActionSetting.HyperlinkTextToDisplay = mySetting.Hyperlink.TextToDisplay; }
            catch { }
            try { myActionSetting.HyperlinkType = mySetting.Hyperlink.Type; }
            catch { }

            try { myActionSetting.SlideShowName = mySetting.SlideShowName; }
            catch { }

            try { myActionSetting.SoundEffectName = mySetting.SoundEffect.Name; }
            catch { }
            try { myActionSetting.SoundEffectType = mySetting.SoundEffect.Type; }
            catch { }
            return myActionSetting;
        }

        /// <summary>
        /// Writes the saved fields back in the same guarded style. HyperlinkType is read by
        /// GetActionSetting but not written here.
        /// </summary>
        private static void SetActionSetting(PowerPoint.ActionSetting mySetting,
                                           ActionSettingProperties actionSetting)
        {
            // Action is written first, ahead of the hyperlink, slide-show and sound fields.
            try { mySetting.Action = actionSetting.Action; }
            catch { }
            try { mySetting.ActionVerb = actionSetting.ActionVerb; }
            catch { }
            try { mySetting.AnimateAction = actionSetting.AnimateAction; }
            catch { }
            try { mySetting.ShowAndReturn = actionSetting.ShowAndReturn; }
            catch { }

            try { mySetting.Hyperlink.Address = actionSetting.HyperlinkAddress; }
            catch { }
            try { mySetting.Hyperlink.EmailSubject = actionSetting.EmailSubject; }
            catch { }
            try { mySetting.Hyperlink.ScreenTip = actionSetting.HyperlinkScreenTip; }
            catch { }
            try { mySetting.Hyperlink.ShowAndReturn = actionSetting.HyperlinkShowAndReturn; }
            catch { }
            try { mySetting.Hyperlink.SubAddress = actionSetting.HyperlinkSubAddress; }
            catch { }
            try { mySetting.Hyperlink.TextToDisplay = actionSetting.HyperlinkTextToDisplay; }
            catch { }
            try { mySetting.SlideShowName = actionSetting.SlideShowName; }
            catch { }
            try { mySetting.SoundEffect.Name = actionSetting.SoundEffectName; }
            catch { }
            try { mySetting.SoundEffect.Type = actionSetting.SoundEffectType; }
            catch { }
        }

        /// <summary>
        /// RGB is written without a guard, so its failure reaches the caller. A SchemeColor failure
        /// is ignored.
        /// </summary>
        private static void SetColorFormat(PowerPoint.ColorFormat colorFormat,
                                           ColorFormatProperties colorSettings)
        {
            colorFormat.RGB = colorSettings.RGB;

            try
            {
                colorFormat.SchemeColor = colorSettings.SchemeColor;
            }
            catch { }
        }

        /// <summary>
        /// RGB must be readable, or the exception reaches the caller. SchemeColor stays at its
        /// default if it cannot be read.
        /// </summary>
        private static ColorFormatProperties GetColorFormat(PowerPoint.ColorFormat colorFormat)
        {
            ColorFormatProperties colorProperties = new ColorFormatProperties();

            colorProperties.RGB = colorFormat.RGB;

            try
            {
                colorProperties.SchemeColor = colorFormat.SchemeColor;
            }
            catch { }
            return colorProperties;
        }

        /// <summary>
        /// Copies back colour, fore colour, transparency and visibility, each in its own try.
        /// Unreadable parts keep their defaults.
        /// </summary>
        private static FillFormatProperties GetFillFormat(PowerPoint.FillFormat fillFormat)
        {
            FillFormatProperties fillProp = new FillFormatProperties();

            try { fillProp.BackColor = GetColorFormat(fillFormat.BackColor); }
            catch { }
            try { fillProp.ForeColor = GetColorFormat(fillFormat.ForeColor); }
            catch { }
            try { fillProp.Transparency = fillFormat.Transparency; }
            catch { }
            try { fillProp.Visible = fillFormat.Visible; }
            catch { }

            return fillProp;
        }

        /// <summary>
        /// Visible is written before the colours and transparency.
        /// </summary>
        private static void SetFillFormat(PowerPoint.FillFormat fillFormat,
                                          FillFormatProperties fillSettings)
        {
            try { fillFormat.Visible = fillSettings.Visible; }
            catch { }
            try { SetColorFormat(fillFormat.BackColor, fillSettings.BackColor); }
            catch { }
            try { SetColorFormat(fillFormat.ForeColor, fillSettings.ForeColor); }
            catch { }
            try { fillFormat.Transparency = fillSettings.Transparency; }
            catch
            {
            }
        }

        /// <summary>
        /// Copies every line property separately, so a line that throws on one property still
        /// records the rest.
        /// </summary>
        private static LineFormatProperties GetLineFormat(PowerPoint.LineFormat lineFormat)
        {
            LineFormatProperties lineProp = new LineFormatProperties();

            try { lineProp.BackColor = GetColorFormat(lineFormat.BackColor); }
            catch { }
            try { lineProp.BeginArrowheadLength = lineFormat.BeginArrowheadLength; }
            catch { }
            try { lineProp.BeginArrowheadStyle = lineFormat.BeginArrowheadStyle; }
            catch { }
            try { lineProp.BeginArrowheadWidth = lineFormat.BeginArrowheadWidth; }
            catch { }

            try
            {
                lineProp.DashStyle = lineFormat.DashStyle;
            }
            catch { }

            try { lineProp.EndArrowheadLength = lineFormat.EndArrowheadLength; }
            catch { }
            try { lineProp.EndArrowheadStyle = lineFormat.EndArrowheadStyle; }
            catch { }
            try { lineProp.EndArrowheadWidth = lineFormat.EndArrowheadWidth; }
            catch { }
            try { lineProp.ForeColor = GetColorFormat(lineFormat.ForeColor); }
            catch { }

            try { lineProp.Pattern = lineFormat.Pattern; }
            catch { }
            try { lineProp.Style = lineFormat.Style; }
            catch { }
            try { lineProp.Transparency = lineFormat.Transparency; }
            catch { }
            try { lineProp.Visible = lineFormat.Visible; }
            catch { }
            try { lineProp.Weight = lineFormat.Weight; }
            catch { }

            return lineProp;
        }

        /// <summary>
        /// BackColor and ForeColor go through SetColorFormat without a guard here, so an RGB
        /// failure on either leaves this method and SetShapeVitals.
        /// </summary>
        private static void SetLineFormat(PowerPoint.LineFormat lineFormat,
                                          LineFormatProperties lineSettings)
        {
            SetColorFormat(lineFormat.BackColor, lineSettings.BackColor);
            try { lineFormat.BeginArrowheadLength = lineSettings.BeginArrowheadLength; }
            catch { }
            try { lineFormat.BeginArrowheadStyle = lineSettings.BeginArrowheadStyle; }
            catch { }
            try { lineFormat.BeginArrowheadWidth = lineSettings.BeginArrowheadWidth; }
            catch { }

            try
            {
                lineFormat.DashStyle = lineSettings.DashStyle;
            }
            catch { }

            try { lineFormat.EndArrowheadLength = lineSettings.EndArrowheadLength; }
            catch { }
            try { lineFormat.EndArrowheadStyle = lineSettings.EndArrowheadStyle; }
            catch { }
            try { lineFormat.EndArrowheadWidth = lineSettings.EndArrowheadWidth; }
            catch { }

            SetColorFormat(lineFormat.ForeColor, lineSettings.ForeColor);

            // Weight is restored only when the saved line was visible. A hidden line keeps the new
            // picture's weight.
            try
            {
                if (lineSettings.Visible == Office.MsoTriState.msoTrue)
                {
                    lineFormat.Weight = lineSettings.Weight;
                }
            }
            catch { }

            try { lineFormat.Pattern = lineSettings.Pattern; }
            catch { }

            try
            {
                lineFormat.Style = lineSettings.Style;
            }
            catch { }

            try { lineFormat.Transparency = lineSettings.Transparency; }
            catch { }

            // Visible is written last, after the other properties have been set.
            try
            {
                lineFormat.Visible = lineSettings.Visible;
            }
            catch { }
        }

        /// <summary>
        /// The outer try wraps reads that are already guarded one by one. Fields that cannot be
        /// read keep their defaults.
        /// </summary>
        private static PlaySettingsProperties GetPlaySettings(PowerPoint.PlaySettings playSettings)
        {
            PlaySettingsProperties myPlaySettings = new PlaySettingsProperties();
            try
            {
                try { myPlaySettings.ActionVerb = playSettings.ActionVerb; }
                catch { }
                try { myPlaySettings.HideWhileNotPlaying = playSettings.HideWhileNotPlaying; }
                catch { }
                try { myPlaySettings.LoopUntilStopped = playSettings.LoopUntilStopped; }
                catch { }
                try { myPlaySettings.PauseAnimation = playSettings.PauseAnimation; }
                catch { }
                try { myPlaySettings.PlayOnEntry = playSettings.PlayOnEntry; }
                catch { }
                try { myPlaySettings.RewindMovie = playSettings.RewindMovie; }
                catch { }
                try { myPlaySettings.StopAfterSlides = playSettings.StopAfterSlides; }
                catch { }
            }
            catch { }

            return myPlaySettings;
        }

        /// <summary>
        /// HideWhileNotPlaying is always written. The other play fields are written only when
        /// Animate is msoTrue; for any other value they are left as the new shape has them.
        /// </summary>
        private static void SetPlaySettings(PowerPoint.PlaySettings playSettings,
                                            PlaySettingsProperties playSettingsProp,
                                            Office.MsoTriState Animate)
        {
            try
            {
                playSettings.HideWhileNotPlaying = playSettingsProp.HideWhileNotPlaying;

                if (Animate == Office.MsoTriState.msoTrue)
                {
                    //Don't set these values if Animate = False!

                    try { playSettings.LoopUntilStopped = playSettingsProp.LoopUntilStopped; }
                    catch { }

                    try { playSettings.ActionVerb = playSettingsProp.ActionVerb; }
                    catch { }
                    try { playSettings.PauseAnimation = playSettingsProp.PauseAnimation; }
                    catch { }
                    try { playSettings.PlayOnEntry = playSettingsProp.PlayOnEntry; }
                    catch { }
                    try { playSettings.RewindMovie = playSettingsProp.RewindMovie; }
                    catch { }
                    try { playSettings.StopAfterSlides = playSettingsProp.StopAfterSlides; }
                    catch { }
                }
            }
            catch { }
        }

        /// <summary>
        /// Only nonzero crops are written, so an uncropped picture gets no writes.
        /// </summary>
        private static void ClearCroppedData(PowerPoint.PictureFormat myPicFormat)
        {
            if (myPicFormat.CropLeft != 0)
                myPicFormat.CropLeft = 0;

            if (myPicFormat.CropBottom != 0)
                myPicFormat.CropBottom = 0;

            if (myPicFormat.CropRight != 0)
                myPicFormat.CropRight = 0;

            if (myPicFormat.CropTop != 0)
                myPicFormat.CropTop = 0;
        }

        /// <summary>
        /// When ICL produced a new image and reports it applied cropping, the crop on the live
        /// shape is cleared before being recorded. The recorded crops are then zero and cannot crop
        /// the already-cropped pixels again.
        /// </summary>
        private static PictureFormatProperties GetPictureFormat(PowerPoint.PictureFormat picFormat, ResultArgs myResultArgs)
        {
            PictureFormatProperties myPicFormat = new PictureFormatProperties();

            if (!Object.ReferenceEquals(myResultArgs, null))
            {
                if (!myResultArgs.IsOriginal && (myResultArgs.Cropped))
                {
                    ClearCroppedData(picFormat);
                }
            }

            // Each field is read separately. A shape without some picture properties keeps
            // defaults for those.
            try { myPicFormat.Brightness = picFormat.Brightness; }
            catch { }
            try { myPicFormat.ColorType = picFormat.ColorType; }
            catch { }
            try { myPicFormat.Contrast = picFormat.Contrast; }
            catch { }
            try { myPicFormat.CropBottom = picFormat.CropBottom; }
            catch { }
            try { myPicFormat.CropTop = picFormat.CropTop; }
            catch { }
            try { myPicFormat.CropRight = picFormat.CropRight; }
            catch { }
            try { myPicFormat.CropLeft = picFormat.CropLeft; }
            catch { }

            // The transparent background and its colour are recorded here; SetPictureFormat
            // decides whether they are written back.
            try { myPicFormat.TransparentBackground = picFormat.TransparentBackground; }
            catch { }
            try { myPicFormat.TransparencyColor = picFormat.TransparencyColor; }
            catch { }

            return myPicFormat;
        }

        /// <summary>
        /// A mixed ColorType is not written back. Transparency is restored only when the saved
        /// colour is greater than 0, the background flag is true, and the colour is not the one
        /// excluded value. Crops are restored only when blSetCroppedData is set, which
        /// GetPictureFormat does not do.
        /// </summary>
        private static void SetPictureFormat(PowerPoint.PictureFormat picFormat,
                            PictureFormatProperties picFormatProp)
        {
            try
            {
                if (picFormatProp.ColorType != Office.MsoPictureColorType.msoPictureColorMixed)
                {
                    picFormat.ColorType = picFormatProp.ColorType;
                }

            }
            catch { }

            try { picFormat.Brightness = picFormatProp.Brightness; }
            catch { }
            try { picFormat.Contrast = picFormatProp.Contrast; }
            catch { }

            // If any of the three conditions fails, the new picture keeps its own transparency
            // settings.
            if (picFormatProp.TransparencyColor > 0 &&
                (picFormatProp.TransparentBackground == Office.MsoTriState.msoTrue)
                && (picFormatProp.TransparencyColor != 16711422))
            {
                try { picFormat.TransparentBackground = picFormatProp.TransparentBackground; }
                catch { }
                try { picFormat.TransparencyColor = picFormatProp.TransparencyColor; }
                catch { }
            }

            // With the flag unset, the new picture keeps the crop it was inserted with.
            if (picFormatProp.blSetCroppedData)
            {
                SetCroppedData(picFormat, picFormatProp);
            }
        }

        /// <summary>
        /// Each crop edge is written on its own, so a failure on one edge does not skip the others.
        /// </summary>
        private static void SetCroppedData(PowerPoint.PictureFormat picFormat, PictureFormatProperties picFormatProp)
        {
            try { picFormat.CropBottom = picFormatProp.CropBottom; }
            catch { }
            try { picFormat.CropTop = picFormatProp.CropTop; }
            catch { }
            try { picFormat.CropRight = picFormatProp.CropRight; }
            catch { }
            try { picFormat.CropLeft = picFormatProp.CropLeft; }
            catch { }
        }

        /// <summary>
        /// All four values are in points, as PowerPoint reports them.
        /// </summary>
        public static ShapePosInfo GetShapePosition(PowerPoint.Shape aShape)
        {
            ShapePosInfo shapePosInfo = new ShapePosInfo();
            shapePosInfo.width = aShape.Width;
            shapePosInfo.height = aShape.Height;
            shapePosInfo.leftPos = aShape.Left;
            shapePosInfo.topPos = aShape.Top;
            return shapePosInfo;
        }

        /// <summary>
        /// The aspect lock is released so that width and height can be set apart. Only values that
        /// differ are written. The shape always ends with the aspect ratio locked, whatever its
        /// state before.
        /// </summary>
        public static void SetShapePosition(PowerPoint.Shape aShape, ShapePosInfo myShapePosInfo)
        {
            if (aShape.LockAspectRatio != Office.MsoTriState.msoFalse)
            {
                aShape.LockAspectRatio = Office.MsoTriState.msoFalse;
            }

            // Size is set before position, so the final Left and Top are the recorded ones.
            if (aShape.Width != myShapePosInfo.width)
            {
                aShape.Width = myShapePosInfo.width;
            }


            if (aShape.Height != myShapePosInfo.height)
            {
                aShape.Height = myShapePosInfo.height;
            }

            // Top and Left are written last.
            if (aShape.Top != myShapePosInfo.topPos)
            {
                aShape.Top = myShapePosInfo.topPos;
            }


            if (aShape.Left != myShapePosInfo.leftPos)
            {
                aShape.Left = myShapePosInfo.leftPos;
            }

            aShape.LockAspectRatio = Office.MsoTriState.msoTrue;
        }

        /// <summary>
        /// Copies a sound's name and type separately. Either one keeps its default if reading it
        /// fails.
        /// </summary>
        private static SoundEffectProperties GetSoundEffectProperties(PowerPoint.SoundEffect mySoundEffect)
        {
            SoundEffectProperties mySoundEffectProp = new SoundEffectProperties();
            try { mySoundEffectProp.Name = mySoundEffect.Name; }
            catch { }
            try { mySoundEffectProp.Type = mySoundEffect.Type; }
            catch { }
            return mySoundEffectProp;
        }
        #endregion
        #region Tags

        /// <summary>
        /// Stores the image type and path as tags. CompressImage later reads the path back under
        /// the same "ImagePath" key. The JPEG start value is replaced by whatever GetFileExt
        /// returns.
        /// </summary>
        internal static void AddTagInfo(PowerPoint.Tags objTags, string strImagePath)
        {
            ImageType imgType = ImageType.JPEG;

            imgType = JaltaTia.CommonLibrary.CommonImage.GetFileExt(strImagePath);

            objTags.Add("ImageType", imgType.ToString());
            objTags.Add("ImagePath", strImagePath);
        }

        /// <summary>
        /// −1 means the shape has no level tag, so compression goes ahead. Otherwise it goes ahead
        /// only when the stored level is above the current quality. For example, a stored 80 with
        /// quality 60 is compressed again; a stored 50 with quality 60 is skipped.
        /// </summary>
        private static bool IsCurrentCompLevelAllowed(int currentLevelShape, JaltaTia.CommonLibrary.CompLevel cLevelCycle)
        {
            if (currentLevelShape != -1)
            {
               if(currentLevelShape <= CompressionConfig.CompressionQuality)
                {
                    Helpers.CommonUtil.WriteCompressionMsg("\tNo Compression needed");
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// An empty tag value gives −1. Any other value must be an integer, or int.Parse throws.
        /// </summary>
        private static int GetTagCompressionLevel(PowerPoint.Shape myShape)
        {
            string value = myShape.Tags.Item("Compressed@Level");
            if (value != "")
            {
                return int.Parse(value);
            }
            return -1;
        }

        /// <summary>
        /// Below version 12 this reads the tag like the Shape overload. From version 12 on, it
        /// always returns −1, so backgrounds are never skipped for their level.
        /// </summary>
        private static int GetTagCompressionLevel(PowerPoint.ShapeRange myShapeRange)
        {
            if (CompressionConfig.fltPPTVersionNumber < 12)
            {
                string value = myShapeRange.Tags.Item("Compressed@Level");
                if (value != "")
                {
                    return int.Parse(value);
                }
            }
            return -1;

        }

        /// <summary>
        /// Tags.Add writes the level under the same key that GetTagCompressionLevel reads.
        /// </summary>
        private static void SetTagCompressionLevel(PowerPoint.Shape myShape, int cLevel)
        {
            myShape.Tags.Add("Compressed@Level", cLevel.ToString());
        }

        /// <summary>
        /// From version 12 on nothing is written, matching the read overload that always returns −1
        /// there.
        /// </summary>
        private static void SetTagCompressionLevel(PowerPoint.ShapeRange myShapeRange, int cLevel)
        {
            if (CompressionConfig.fltPPTVersionNumber < 12)
            {
                myShapeRange.Tags.Add("Compressed@Level", cLevel.ToString());
            }
        }

        #endregion
        #region Shape Type Checks

        /// <summary>
        /// From version 12 on, a shape counts as a diagram when its name contains "diagram" in any
        /// case. Below 12, it counts when Diagram.Nodes can be read and is not null. Any exception
        /// means it is not a diagram.
        /// </summary>
        private static bool IsDiagramShape(PowerPoint.Shape aShape)
        {
            //Tests the shape to determine if it is a diagram node
            try
            {
                if (CompressionConfig.fltPPTVersionNumber >= 12)
                {
                    if (aShape.Name.ToLower().Contains("diagram"))
                    {
                        return true;
                    }
                }
                else
                {
                    if (aShape.Diagram.Nodes != null)
                    {
                        return true;
                    }
                }
            }
            catch { }
            return false;
        }

       /// <summary>
       /// Limits the check to picture-like shape types and rejects diagrams. A visible picture fill
       /// counts as a picture. An invisible picture fill is changed to an invisible solid fill and
       /// rejected, so this check can modify the shape. Textured fills are rejected. Everything
       /// else counts only if its PictureFormat can be read.
       /// </summary>
       internal static bool IsPicture(PowerPoint.Shape aShape)
        {
            //Tests the shape to determine if it is a picture shape.
            if (aShape.Type == Office.MsoShapeType.msoPicture ||
                aShape.Type == Office.MsoShapeType.msoPlaceholder ||
                (aShape.Type == Office.MsoShapeType.msoEmbeddedOLEObject) ||
                (aShape.Type == Office.MsoShapeType.msoLinkedPicture) ||
                (aShape.Type == Office.MsoShapeType.msoLinkedOLEObject) ||
                (aShape.Type == Office.MsoShapeType.msoAutoShape))
            {
                
                //Special diagram rejection
                if (IsDiagramShape(aShape))
                {
                    return false;
                }

                try
                {
                    // Reading the fill can throw for some types. Such shapes fall through to the
                    // PictureFormat probe below.
                    if (aShape.Fill.Type == Office.MsoFillType.msoFillPicture)
                    {
                        //Only true if there  is no picfill on an autoshape.
                        if (aShape.Fill.Visible != Office.MsoTriState.msoTrue)
                        {
                            //needed for 2007
                            aShape.Fill.Solid();
                            // Side effect: the hidden picture fill is replaced with a hidden solid
                            // fill before false is returned.
                            aShape.Fill.Visible = Office.MsoTriState.msoFalse;
                            return false;
                        }
                        return true;
                    }
                    else if (aShape.Fill.Type == Office.MsoFillType.msoFillTextured)
                    {
                        return false;
                    }
                }
                catch
                {
                }

                try
                {
                    //Shapes without picture data throw when these properties are read.
                    int myType = (int)aShape.PictureFormat.ColorType;
                    double myBright = aShape.PictureFormat.Brightness;
                    // Both reads succeeded, so the shape has picture data.
                    return true;
                }
                catch
                {
                    return false;
                }

            }
            return false;
        }

        //Checks to see if the Shape is a grouped shape.
        internal static bool IsGroupedShape(PowerPoint.Shape aShape)
        {
            // Only the group type counts; shapes inside a group are not checked here.
            if (aShape.Type == Office.MsoShapeType.msoGroup)
            {
                return true;
            }
            return false;
        }

        internal static bool IsAnimated(PowerPoint.Shape aShape)
        {
            // Uses the older AnimationSettings.Animate flag. Effects that exist only on the
            // timeline are not looked at.
            if (aShape.AnimationSettings.Animate == Office.MsoTriState.msoTrue)
            {
                return true;
            }
            return false;
        }

        internal static bool IsCropped(PowerPoint.Shape aShape)
        {
            try
            {

                // Any nonzero crop counts, negative values included. A shape whose PictureFormat
                // throws counts as uncropped.
                if (aShape.PictureFormat.CropBottom != 0 ||
                    aShape.PictureFormat.CropTop != 0 ||
                    aShape.PictureFormat.CropLeft != 0 ||
                    aShape.PictureFormat.CropRight != 0)
                {
                    return true;
                }
            }
            catch { }

            return false;
        }

        //Checks to see if the Shape is a PicRect.
        internal static bool IsPicRect(PowerPoint.Shape aShape)
        {
            // Any shape with a picture fill counts, whatever its type. In CompressImage,
            // non-AutoShape shapes with a picture fill have already been rejected by
            // IsPictureWithPictureFill, so only AutoShapes reach the fill branch there.
            try
            {
                //Also only true on picrects
                if (aShape.Fill.Type == Office.MsoFillType.msoFillPicture)
                {
                    return true;
                }
            }
            catch
            {
            }
            return false;
        }

        //This method checks for a trasparent colour.
        internal static bool HasTransColor(PowerPoint.Shape aShape)
        {
            try
            {
                // Both the transparent-background flag and a colour of 0 or more are needed.
                // Reading failures count as no transparency.
                if (aShape.PictureFormat.TransparentBackground == Office.MsoTriState.msoTrue &&
                   aShape.PictureFormat.TransparencyColor >= 0)
                {
                    return true;
                }
            }
            catch
            {
                return false;
            }
            return false;
        }

        //Checks to see if the Shape is a RotatedShapeWithPictureFill.
        internal static bool IsRotatedShapeWithPictureFill(PowerPoint.Shape aShape)
        {
            try
            {
                // Only a visible picture fill on a rotated shape matches. CompressImage rejects
                // these before loading anything.
                if (aShape.Fill.Type == Office.MsoFillType.msoFillPicture &&
                    aShape.Fill.Visible == Office.MsoTriState.msoTrue &&
                    aShape.Rotation != 0)
                {
                    return true;
                }
            }
            catch { }
            return false;

        }

        //Checks to see if the Shape is a PictureWithPictureFill.
        internal static bool IsPictureWithPictureFill(PowerPoint.Shape aShape)
        {
            try
            {
                // Matches shapes with a picture fill whose type is anything other than AutoShape.
                // Read failures count as no match.
                if (aShape.Type != Office.MsoShapeType.msoAutoShape && aShape.Fill.Type == Office.MsoFillType.msoFillPicture)
                {
                    return true;
                }
            }
            catch { }
            return false;
        }

        //Checks to see if the Shape is a OLEShape.
        internal static bool IsOLEShape(PowerPoint.Shape aShape)
        {
            try
            {
                // A shape counts as OLE when its OLEFormat.ProgID can be read. The value itself is
                // not used.
                string myName = aShape.OLEFormat.ProgID;
                return true;
            }
            catch { }
            return false;
        }

        //Checks to see if the shape it has the right format to be compressed.
        internal static bool IsValidOLEFormat(PowerPoint.Shape aShape)
        {
            string strFormat = "";
            try
            {
                // A shape whose ProgID cannot be read is not an OLE object, so there is nothing
                // here to reject.
                strFormat = aShape.OLEFormat.ProgID;
            }
            catch
            {
                return true;
            }

            Helpers.CommonUtil.WriteCompressionMsg("\tOLE-" + strFormat);

            StringCollection strValidExts = GetValidShapeOLEFormats();

            foreach (string strValidExt in strValidExts)
            {
                // The ProgID is lower-cased and searched for each entry as a substring, so, for
                // example, a ProgID containing "Paint" matches "paint".
                if (strFormat.ToLower().IndexOf(strValidExt) != -1)
                {
                    return true;
                }
            }

            // A ProgID with no match raises InvalidOLEType through ThrowAndLogIfRequired. If that
            // call returns, false is returned and ShapeCompressionContinueChecks throws instead.
            PPTException theEx = new PPTException(CompEngineUtil.CEngineRecoverableExpType.InvalidOLEType, "Invalid OLE Type found - " + strFormat);
            theEx.ThrowAndLogIfRequired();

            return false;
        }

        internal static StringCollection GetValidShapeOLEFormats()
        {
            // The entries are all lower case because IsValidOLEFormat lower-cases the ProgID
            // before comparing.
            StringCollection myStringCollection = new StringCollection();
            myStringCollection.Add("msphotoed");
            myStringCollection.Add("paint");
            myStringCollection.Add("clipart");
            myStringCollection.Add("photo");
            myStringCollection.Add("image");
            myStringCollection.Add("pbrush");
            myStringCollection.Add("unknown");
            myStringCollection.Add("picture");
            myStringCollection.Add("acroexch");
            myStringCollection.Add("cdraw");
            myStringCollection.Add("coreldraw");
            myStringCollection.Add("cad");
            myStringCollection.Add("drawing");
            myStringCollection.Add("metafile");
            myStringCollection.Add("staticdib");
            myStringCollection.Add("");



            return myStringCollection;

        }

        #endregion
        #region Compression Checks

        /// <summary>
        /// Runs the checks in a fixed order, before any image is loaded: transparency colour, OLE
        /// type, rotated picture fill, then a non-AutoShape with a picture fill. The first one that
        /// fails throws a recoverable PPTException naming the image file, so CompressImage stops
        /// before changing the shape.
        /// </summary>
        private static void ShapeCompressionContinueChecks(PowerPoint.Shape aShape, string strImagePath)
        {
            //Check if the shape has Transparency
            if (HasTransColor(aShape))
            {
                Helpers.CommonUtil.WriteCompressionMsg("\tHas Trans Colour");
                // A transparency colour would not survive conversion to JPEG, which has no
                // transparency, so such shapes are rejected outright.
                throw new PPTException(CompEngineUtil.CEngineRecoverableExpType.HasTransColour, "Filename = " + strImagePath);
            }

            //Test to see if the Shape has OLE data associated with it.
            if (!IsValidOLEFormat(aShape))
            {
                throw new PPTException(CompEngineUtil.CEngineRecoverableExpType.InvalidOLEType, "Filename = " + strImagePath);
            }

            //Test to see if the Shape is a RotatedShapeWithPictureFill
            if (IsRotatedShapeWithPictureFill(aShape))
            {
                Helpers.CommonUtil.WriteCompressionMsg("\tIs Rotated PicRect");
                throw new PPTException(CompEngineUtil.CEngineRecoverableExpType.RotatedPicRect, "Filename = " + strImagePath);
            }

            //Test to see if the Shape is a PictureWithPictureFill
            if (IsPictureWithPictureFill(aShape))
            {
                Helpers.CommonUtil.WriteCompressionMsg("\tPicture with Filled Rect");
                throw new PPTException(CompEngineUtil.CEngineRecoverableExpType.PictuteWithFilledPicRect, "Filename = " + strImagePath);
            }
        }

        #endregion
    }
}
