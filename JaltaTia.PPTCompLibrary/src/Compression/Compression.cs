/*
 * Declares plain value types that hold a snapshot of a PowerPoint shape's settings, from position,
 * fill, line and picture format to animation, play settings and click or hover actions.
 * ShapeProperties is the aggregate and nests most of the others as struct fields. Copying it
 * copies those nested values, while the ArrayList and Shape references it holds stay shared
 * between copies. No type has methods or constructors, so a default instance has zeroed numbers,
 * null strings and references, and each MsoTriState field reads as msoFalse.
 */
using System;
using System.Collections;
using JaltaTia.PPTCompLibrary.Globals;
using System.Drawing;
using PowerPoint = Microsoft.Office.Interop.PowerPoint;
using Microsoft.Office.Core;
using JaltaTia.CommonLibrary;

namespace JaltaTia.PPTCompLibrary.Compression
{
    #region ShapeProperties Structure
    internal struct ShapeProperties
    {
        internal ShapePosInfo PosInfo;
        internal string AlternativeText;
        internal FillFormatProperties Fill;
        internal LineFormatProperties Line;
        internal string Name;
        internal float Rotation;
        internal PictureFormatProperties PictureFormat;
        internal MsoTriState Visible;
        internal AnimationProperties AnimProperties;

        //Used for old PPT animations (pre-2007)
        internal ArrayList AnimationEffects;

        // While applying fill, line, text range, a temporary shape will be added.  This object is used to keep that temporary shape
        internal PowerPoint.Shape TempShape;

        internal ActionSettingsProperties ActionProperties;
    }
    #endregion

    #region ShapeObject Structure
    /// <summary>
    /// Pairs a live interop shape with an integer ID; copies of this struct share the same Shape
    /// reference, and a default value has a null shape and ID 0.
    /// </summary>
    internal struct ShapeObject
    {
        internal PowerPoint.Shape myShape;
        internal int ID;
    }
    #endregion

    #region LineFormatProperties Structure
    internal struct LineFormatProperties
    {
        internal ColorFormatProperties BackColor;

        internal MsoArrowheadLength BeginArrowheadLength;

        internal MsoArrowheadStyle BeginArrowheadStyle;

        internal MsoArrowheadWidth BeginArrowheadWidth;

        internal MsoLineDashStyle DashStyle;

        internal MsoArrowheadLength EndArrowheadLength;

        internal MsoArrowheadStyle EndArrowheadStyle;

        internal MsoArrowheadWidth EndArrowheadWidth;

        internal ColorFormatProperties ForeColor;

        internal MsoPatternType Pattern;

        internal MsoLineStyle Style;

        internal float Transparency;

        internal MsoTriState Visible;

        internal float Weight;
    }
    #endregion

    #region ColorFormatProperties Structure
    /// <summary>
    /// Holds a color both as a packed RGB integer and as a PowerPoint color scheme index, the two
    /// ways a PowerPoint color can be given.
    /// </summary>
    internal struct ColorFormatProperties
    {
        internal int RGB;

        internal PowerPoint.PpColorSchemeIndex SchemeColor;
    }
    #endregion

    #region FillFormatProperties Structure
    internal struct FillFormatProperties
    {
        internal ColorFormatProperties BackColor;

        internal ColorFormatProperties ForeColor;

        internal float Transparency;

        internal MsoTriState Visible;
    }
    #endregion

    #region PictureFormatProperties Structure
    internal struct PictureFormatProperties
    {
        internal float Brightness;

        internal MsoPictureColorType ColorType;

        internal float Contrast;

        internal float CropTop;

        internal float CropBottom;

        internal float CropLeft;

        internal float CropRight;

        internal int TransparencyColor;

        internal MsoTriState TransparentBackground;

        internal bool blSetCroppedData;
    }
    #endregion

    #region AnimationProperties Structure
    internal struct AnimationProperties
    {
        internal PowerPoint.PpAdvanceMode AdvanceMode;

        internal float AdvanceTime;

        internal PowerPoint.PpAfterEffect AfterEffect;

        internal Microsoft.Office.Core.MsoTriState Animate;

        internal int AnimationOrder;

        internal Microsoft.Office.Core.MsoTriState AnimateBackground;

        internal Microsoft.Office.Core.MsoTriState AnimateTextInReverse;

        internal PowerPoint.PpChartUnitEffect ChartUnitEffect;

        internal PowerPoint.PpEntryEffect EntryEffect;

        internal PowerPoint.PpTextLevelEffect TextLevelEffect;

        internal PowerPoint.PpTextUnitEffect TextUnitEffect;

        /// <summary>
        /// The dim color is split into these two fields instead of a nested ColorFormatProperties,
        /// but it keeps the same pair of RGB value and scheme index.
        /// </summary>
        internal int DimColor_RGB;

        internal PowerPoint.PpColorSchemeIndex DimColor_SchemeColor;

        internal PlaySettingsProperties PlaySettings;
    }
    #endregion

    #region ResizeInfo Structure
    /// <summary>
    /// IsEmpty is a stored flag, not worked out from NewSize or UnCroppedRegion, so a default
    /// ResizeInfo has IsEmpty false even though its size and region are all zero.
    /// </summary>
    internal struct ResizeInfo
    {
        internal Size NewSize;

        internal Rectangle UnCroppedRegion;

        internal bool IsEmpty;
    }
    #endregion

    #region ActionSettingsProperties Structure
    internal struct ActionSettingsProperties
    {
        internal ActionSettingProperties MouseClick;

        internal ActionSettingProperties MouseOver;

        /// <summary>
        /// Populated is false in a default value, so a zeroed record reads as not populated even
        /// though MouseClick and MouseOver exist with default fields.
        /// </summary>
        internal Boolean Populated;
    }
    #endregion

    #region ActionSettingProperties Structure
    /// <summary>
    /// Mirrors one action setting of a shape, with its hyperlink and sound effect settings spread
    /// into prefixed fields; the string fields are null until assigned.
    /// </summary>
    internal struct ActionSettingProperties
    {
        internal PowerPoint.PpActionType Action;

        internal String ActionVerb;

        internal MsoTriState AnimateAction;

        internal MsoTriState ShowAndReturn;

        internal String HyperlinkAddress;

        internal String EmailSubject;

        internal String HyperlinkScreenTip;

        internal MsoTriState HyperlinkShowAndReturn;

        internal String HyperlinkSubAddress;

        internal String HyperlinkTextToDisplay;

        internal MsoHyperlinkType HyperlinkType;

        internal String SlideShowName;

        /// <summary>
        /// This name and the type below hold the same pair that SoundEffectProperties keeps as its
        /// own struct.
        /// </summary>
        internal String SoundEffectName;

        internal PowerPoint.PpSoundEffectType SoundEffectType;
    }
    #endregion

    #region PlaySettingsProperties Structure
    internal struct PlaySettingsProperties
    {
        internal string ActionVerb;

        internal MsoTriState HideWhileNotPlaying;

        internal MsoTriState LoopUntilStopped;

        internal MsoTriState PauseAnimation;

        internal MsoTriState PlayOnEntry;

        internal MsoTriState RewindMovie;

        internal Int32 StopAfterSlides;
    }
    #endregion

    #region SoundEffectProperties Structure
    /// <summary>
    /// Pairs a sound effect name with its PowerPoint sound effect type; a default value has a null
    /// name.
    /// </summary>
    internal struct SoundEffectProperties
    {
        internal string Name;

        internal PowerPoint.PpSoundEffectType Type;
    }
    #endregion
}
