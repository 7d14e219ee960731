// Stand-in for the Word object model (Microsoft.Office.Interop.Word): the enums the Word library
// names. Word can't run here; see README.md.
namespace Microsoft.Office.Interop.Word
{
	public enum WdAlertLevel { wdAlertsNone = 0, wdAlertsAll = -1 }
	public enum WdBrowserLevel { wdBrowserLevelV4 = 0, wdBrowserLevelMicrosoftInternetExplorer5 = 1 }
	public enum WdHeaderFooterIndex { wdHeaderFooterPrimary = 1, wdHeaderFooterFirstPage = 2, wdHeaderFooterEvenPages = 3 }
	public enum WdInlineShapeType { wdInlineShapeEmbeddedOLEObject = 1, wdInlineShapeLinkedOLEObject = 2, wdInlineShapePicture = 3, wdInlineShapeLinkedPicture = 4, wdInlineShapeChart = 12 }
	public enum WdMeasurementUnits { wdInches = 0, wdCentimeters = 1, wdMillimeters = 2, wdPoints = 3, wdPicas = 4 }
	public enum WdNewDocumentType { wdNewBlankDocument = 0 }
	public enum WdProtectionType { wdNoProtection = -1, wdAllowOnlyRevisions = 0, wdAllowOnlyComments = 1, wdAllowOnlyFormFields = 2, wdAllowOnlyReading = 3 }
	public enum WdRelativeHorizontalPosition { wdRelativeHorizontalPositionMargin = 0, wdRelativeHorizontalPositionPage = 1, wdRelativeHorizontalPositionColumn = 2, wdRelativeHorizontalPositionCharacter = 3 }
	public enum WdRelativeVerticalPosition { wdRelativeVerticalPositionMargin = 0, wdRelativeVerticalPositionPage = 1, wdRelativeVerticalPositionParagraph = 2, wdRelativeVerticalPositionLine = 3 }
	/// <summary>
	/// Word's WdSaveFormat also has other formats, such as PDF and filtered HTML; only these three
	/// are defined here.
	/// </summary>
	public enum WdSaveFormat { wdFormatDocument = 0, wdFormatHTML = 8, wdFormatDocumentDefault = 16 }
	public enum WdSaveOptions { wdDoNotSaveChanges = 0, wdSaveChanges = -1, wdPromptToSaveChanges = -2 }
	public enum WdSeekView { wdSeekMainDocument = 0, wdSeekPrimaryHeader = 1, wdSeekFirstPageHeader = 2, wdSeekEvenPagesHeader = 3, wdSeekPrimaryFooter = 4, wdSeekFirstPageFooter = 5, wdSeekEvenPagesFooter = 6, wdSeekCurrentPageHeader = 9, wdSeekCurrentPageFooter = 10 }
	public enum WdViewType { wdNormalView = 1, wdPrintView = 3 }
	public enum WdWordDialog { wdDialogFormatPicture = 187, wdDialogFormatDrawingObject = 960 }
	public enum WdWrapSideType { wdWrapBoth = 0, wdWrapLeft = 1, wdWrapRight = 2, wdWrapLargest = 3 }
	public enum WdWrapType { wdWrapSquare = 0, wdWrapTight = 1, wdWrapThrough = 2, wdWrapNone = 3, wdWrapTopBottom = 4, wdWrapBehind = 5, wdWrapInline = 7 }
}
