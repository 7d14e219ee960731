using System;
using Microsoft.Office.Core;
using JaltaTia.CommonLibrary;
using Word = Microsoft.Office.Interop.Word;

namespace JaltaTia.WRDCompLibrary.Compression
{
    #region Handling Shape Structs

    /// <summary>
    /// Enumeration used to refer to the type of shape passed and
    /// distinguishes between types of shape objects this compression
    /// library uses.
    /// </summary>
    internal enum ShapeType
    {
        /// <summary>
        /// Indicates that the shape is a floating shape
        /// </summary>
        Shape,

        /// <summary>
        /// Indicates that the shape is inline with the text
        /// </summary>
        InlineShape
    };

    /// <summary>
    /// A shape object used to store shape information
    /// </summary>
    internal struct ShapeObject
    {
        /// <summary>
        /// This shape reference
        /// </summary>
        internal Word.Shape myShape;

        /// <summary>
        /// This shape's ID from the library
        /// </summary>
        internal Int32 ID;
    }

    /// <summary>
    /// This structure holds shape properties for a normal shape (in content pane)
    /// </summary>
    internal struct ShapeProperties
    {
        /// <summary>
        /// The shape pos info for this shape
        /// </summary>
        internal ShapePosInfo PosInfo;

        /// <summary>
        /// Shape alternative text
        /// </summary>
        internal string AlternativeText;

        /// <summary>
        /// The shape name
        /// </summary>
        internal string Name;

        /// <summary>
        /// Rotation amount of the shape
        /// </summary>
        internal float Rotation;

        #region Shape Format Properties

        /// <summary>
        /// Picture format properties
        /// </summary>
        internal PictureFormatProperties PictureFormat;

        #endregion

        /// <summary>
        /// If the shape is visible or not
        /// </summary>
        internal MsoTriState Visible;

        #region Hyperlink properties

        /// <summary>
        /// Shape hyperlink
        /// </summary>
        internal HyperlinkSettings Hyperlink;
        #endregion

        /// <summary>
        /// Horizontal anchor point of the shape
        /// </summary>
        internal Word.WdRelativeHorizontalPosition RelativeHorizontalPosition;
        
        /// <summary>
        /// Vertical anchor point of the shape
        /// </summary>
        internal Word.WdRelativeVerticalPosition RelativeVerticalPosition;

        #region Wrap Properties

        /// <summary>
        /// Wrap format for this shape
        /// </summary>
        internal WrapFormatPropeties WrapFormat;
        
        #endregion

        /// <summary>
        /// True if the shape properies of the parent shape is empty.
        /// </summary>
        internal bool IsEmpty;
    }

    /// <summary>
    /// This structure holds information for a resizing operation
    /// This information allows us to keep from having to make a copy
    /// of images as we compress documents.
    /// </summary>
    internal struct ResizeInfo
    {
        /// <summary>
        /// The shape position info
        /// </summary>
        internal ShapePosInfo ShapePosition;

        /// <summary>
        /// The new size of the shape as defined by Word
        /// </summary>
        internal System.Drawing.Size NewSize;

        /// <summary>
        /// The original image size before kCrop and absolutions were applied
        /// </summary>
        internal System.Drawing.Rectangle UnCroppedRegion;

        /// <summary>
        /// If the ImageObj is empty or not
        /// </summary>
        internal bool IsEmpty;

        /// <summary>
        /// Width difference between the two images
        /// </summary>
        internal float fltWidthScaleRatio;

        /// <summary>
        /// Height difference between the two images
        /// </summary>
        internal float fltHeightScaleRatio;

        /// <summary>
        /// The original image horizontal and vertical DPI (Dots Per Inch)
        /// </summary>
        internal float fltOriginalImageDPI;
    }

    #endregion

    #region Shape Format Property Structs

    /// <summary>
    /// FillFormat properties from Word
    /// </summary>
    internal struct FillFormatProperties
    {
        /// <summary>
        /// The fill's back color
        /// </summary>
        internal ColorFormatProperties BackColor;

        /// <summary>
        /// The fill's fore color
        /// </summary>
        internal ColorFormatProperties ForeColor;

        /// <summary>
        /// The fill's transparency amount
        /// </summary>
        internal float Transparency;

        /// <summary>
        /// The fill visibility property
        /// </summary>
        internal MsoTriState Visible;
    }

    /// <summary>
    /// LineFormat properites from Word
    /// </summary>
    internal struct LineFormatProperties
    {
        /// <summary>
        /// The line's back color
        /// </summary>
        internal ColorFormatProperties BackColor;

        /// <summary>
        /// The length of the beginning arrow head
        /// </summary>
        internal MsoArrowheadLength BeginArrowheadLength;
        /// <summary>
        /// Begin and end arrowhead members are kept as separate fields so each end of the line can
        /// be restored on its own.
        /// </summary>
        internal MsoArrowheadStyle BeginArrowheadStyle;
        internal MsoArrowheadWidth BeginArrowheadWidth;
        /// <summary>
        /// Dash style is kept apart from Style, which holds the line's compound style.
        /// </summary>
        internal MsoLineDashStyle DashStyle;
        internal MsoArrowheadLength EndArrowheadLength;
        internal MsoArrowheadStyle EndArrowheadStyle;
        internal MsoArrowheadWidth EndArrowheadWidth;
        /// <summary>
        /// ForeColor is the main line color; BackColor only shows where Pattern draws a two-color
        /// line.
        /// </summary>
        internal ColorFormatProperties ForeColor;
        internal MsoPatternType Pattern;
        internal MsoLineStyle Style;
        /// <summary>
        /// Transparency and Weight are plain floats copied from the line format and written back
        /// unchanged.
        /// </summary>
        internal float Transparency;
        /// <summary>
        /// Tri-state rather than bool, because Office can report a mixed state for the line's
        /// visibility.
        /// </summary>
        internal Microsoft.Office.Core.MsoTriState Visible;
        internal float Weight;
    }

    /// <summary>
    /// ColorFormat properties from Word
    /// </summary>
    internal struct ColorFormatProperties
    {
        /// <summary>
        /// Holds the packed integer color exactly as Office reports it, so it can be written back
        /// without conversion.
        /// </summary>
        internal int RGB;
    }

    /// <summary>
    /// PictureFormat properties from Word
    /// </summary>
    internal struct PictureFormatProperties
    {
        /// <summary>
        /// Brightness and Contrast are copied from the picture format so a replaced picture keeps
        /// the same look.
        /// </summary>
        internal float Brightness;
        internal MsoPictureColorType ColorType;
        internal float Contrast;
        /// <summary>
        /// The four crop values are saved so the replacement picture can be cropped by the same
        /// amounts.
        /// </summary>
        internal float CropTop;
        internal float CropBottom;
        internal float CropLeft;
        internal float CropRight;
        /// <summary>
        /// Works together with TransparentBackground; the color is only relevant when that flag
        /// marks a transparent background.
        /// </summary>
        internal int TransparencyColor;
        internal MsoTriState TransparentBackground;
    }

    /// <summary>
    /// Wrap format properties from Word
    /// </summary>
    internal struct WrapFormatPropeties
    {
        /// <summary>
        /// Distances between the shape and the text wrapped around it, one per side.
        /// </summary>
        internal float DistanceBottom;
        internal float DistanceLeft;
        internal float DistanceRight;
        internal float DistanceTop;
        /// <summary>
        /// Side and Type follow the Word wrap enumerations; Wrap is kept as a raw integer next to
        /// them.
        /// </summary>
        internal Word.WdWrapSideType Side;
        internal Word.WdWrapType Type;
        internal int Wrap;
    }

    #endregion

    #region Handling Inline Shape Structs

    /// <summary>
    /// Stores info about a Word InlineShape object 
    /// </summary>
    internal struct InlineShapeObject
    {
        /// <summary>
        /// This shape range's ID
        /// </summary>
        internal string strShapeRangeStartID;

        /// <summary>
        /// This inline shape
        /// </summary>
        internal Word.InlineShape myShape;

        /// <summary>
        /// A collection of inline shapes this shape belongs to
        /// </summary>
        internal Word.InlineShapes aryInlineShapeCol;

        /// <summary>
        /// The original alt text
        /// </summary>
        internal string strOriginalAltText;
    }

    /// <summary>
    /// Stores various inline shape properites
    /// </summary>
    internal struct InlineShapeProperties
    {
        /// <summary>
        /// Original width of the shape
        /// </summary>
        internal float Width;

        /// <summary>
        /// Original height of the shape
        /// </summary>
        internal float Height;

        /// <summary>
        /// 10% height
        /// </summary>
        internal float flt10Height;

        /// <summary>
        /// 100% height
        /// </summary>
        internal float flt100Height;

        /// <summary>
        /// 500% height
        /// </summary>
        internal float flt500Height;

        /// <summary>
        /// Width of the shape expressed in terms of % of image size
        /// </summary>
        internal string strWidth;

        /// <summary>
        /// Height of the shape expressed in terms of % of image size
        /// </summary>
        internal string strHeight;

        /// <summary>
        /// Zoom in or out amount
        /// </summary>
        internal int intZoomPer;

        /// <summary>
        /// Shape alternative text
        /// </summary>
        internal string AlternativeText;

        #region Format Properties Structs

        /// <summary>
        /// The shapes fill properties
        /// </summary>
        internal FillFormatProperties Fill;

        /// <summary>
        /// The shape's line properties
        /// </summary>
        internal LineFormatProperties Line;

        /// <summary>
        /// Images specific properties
        /// </summary>
        internal PictureFormatProperties PictureFormat;

        #endregion

        /// <summary>
        /// Shape's hyperlink properties
        /// </summary>
        internal HyperlinkSettings Hyperlink;

        /// <summary>
        /// If the aspect ratio of the image in shape is locked or not
        /// </summary>
        internal MsoTriState LockAspectRatio;
    }

    /// <summary>
    /// Structure holding hyperlink settings
    /// </summary>
    internal struct HyperlinkSettings
    {
        /// <summary>
        /// Each member is typed as object so the value can be handed straight back to Interop calls
        /// that take object arguments.
        /// </summary>
        internal object Address;
        /// <summary>
        /// Kept apart from Address so both values read from the document can be restored.
        /// </summary>
        internal object AddressOld;
        internal object EmailSubject;
        internal object ScreenTip;
        internal object SubAddress;
        internal object Target;
        internal object TextToDisplay;
        /// <summary>
        /// Set when the members above were filled from a real hyperlink; when false they hold
        /// defaults and no link should be re-created.
        /// </summary>
        internal bool blPopulated;
    }

    #endregion

    #region Text Frame Structs

    /// <summary>
    /// Basic text frame object structure
    /// </summary>
    internal struct TextFrameObject
    {
        /// <summary>
        /// Parent object for the group of inline text frames
        /// </summary>
        internal Word.Shape myTextFrameParent;

        /// <summary>
        /// Collection of inline text frame location
        /// </summary>
        internal System.Collections.ArrayList aryInlineTextFrames;
    }

    #endregion
}
