namespace JaltaTia.WRDCompLibrary.Globals
{
    #region Global Enums
    
    /// <summary>
    /// Enumeration of fatal expression types that occured that could
    /// affect the compression job.
    /// </summary>
    internal enum WRDFatalExpType
    {
        /// <summary>
        /// Undoes compression work. Document cannot be rendered or printed due to
        /// nasty conditions.
        /// </summary>
        CantDisplayOrPrintPictureMsgBoxOccured
    };

    /// <summary>
    /// This enumeration lists Recoverable types of exceptions
    /// These sorts of exception don't compromise the out come
    /// of the information, therefore alert users and continue processing
    /// </summary>
    internal enum WRDRecoverableExpType
    {
        /// <summary>
        /// Is there is match in an inline shape for KeepDimensions
        /// </summary>
        InlineShapeMatchHTML,

        /// <summary>
        /// If the div match counts for textframes is more than just 2 or when
        /// there is only one and one is return.
        /// </summary>
        InvalidTextFrameDivMatchCount,

        /// <summary>
        /// If the number of text frame v:shape matches is more than just 2 matches
        /// or only one in the case of odd or even size textframes.
        /// </summary>
        InvalidTextFrameVShapeMatchCount,

        /// <summary>
        /// If a shape is supposed to be compressed but there are no shapes to
        /// compress either in textframes or out.
        /// </summary>
        NoTextFrameMatches,

        /// <summary>
        /// Shape was wrapped as an inline shape and is not compressed
        /// </summary>
        ShapeWrappedAsInline,

        /// <summary>
        /// The position info for the shape is invalid
        /// </summary>
        ShapePositionInfoInvalid,

        /// <summary>
        /// An Inline shape has an alpha/transparency value
        /// </summary>
        InlineWithFill,

        /// <summary>
        /// An inline shape has a border
        /// </summary>
        InlineWithLine,

        /// <summary>
        /// An exception occured while scaling a floating shape
        /// </summary>
        ScalingShapeFailedOnScaleHeight,

        /// <summary>
        /// An exception occured while scaling an inline shape
        /// </summary>
        ScalingInlineFailed,

        /// <summary>
        /// An expection occured while scaling an inline shape with
        /// a bounding or due to compression or no compression
        /// </summary>
        ScalingInlineWithDialogsFailed,

        /// <summary>
        /// Occurs when we can't pickup the shape properties from a shape
        /// </summary>
        FailedToPickUpShapeAtributes,

        /// <summary>
        /// Occurs when we can't cut and paste the range of text to a shape area
        /// </summary>
        FailedToCutAndPasteShape,

        /// <summary>
        /// Occurs when we can't compress a text frame
        /// </summary>
        FailedToCompressTextFrame,

        /// <summary>
        /// Occurs when we can't compress a header or footer in Word
        /// </summary>
        FailedCompressHeaderFooter
    }

    #endregion
}
