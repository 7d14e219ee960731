// Stand-in for the Office core type library (Microsoft.Office.Core): only the enums that the
// Word and PowerPoint libraries name. Office can't run here; see README.md.
namespace Microsoft.Office.Core
{
	public enum MsoTriState { msoFalse = 0, msoTrue = -1, msoCTrue = 1, msoTriStateToggle = -3, msoTriStateMixed = -2 }
	/// <summary>
	/// Most of these enums declare only a few of the library's members. MsoAutoShapeType here has
	/// just the rectangle and mixed values, while the library lists many shapes.
	/// </summary>
	public enum MsoAutoShapeType { msoShapeMixed = -2, msoShapeRectangle = 1 }
	public enum MsoDocProperties { msoPropertyTypeNumber = 1, msoPropertyTypeBoolean = 2, msoPropertyTypeDate = 3, msoPropertyTypeString = 4, msoPropertyTypeFloat = 5 }
	public enum MsoEncoding { msoEncodingWestern = 1252 }
	public enum MsoFeatureInstall { msoFeatureInstallNone = 0, msoFeatureInstallOnDemand = 1 }
	public enum MsoFillType { msoFillMixed = -2, msoFillSolid = 1, msoFillPatterned = 2, msoFillGradient = 3, msoFillTextured = 4, msoFillBackground = 5, msoFillPicture = 6 }
	public enum MsoPictureColorType { msoPictureMixed = -2, msoPictureColorMixed = -2, msoPictureAutomatic = 1, msoPictureGrayscale = 2, msoPictureBlackAndWhite = 3, msoPictureWatermark = 4 }
	public enum MsoScaleFrom { msoScaleFromTopLeft = 0, msoScaleFromMiddle = 1, msoScaleFromBottomRight = 2 }
	public enum MsoScreenSize { msoScreenSize800x600 = 2 }
	public enum MsoShapeType { msoShapeTypeMixed = -2, msoAutoShape = 1, msoEmbeddedOLEObject = 7, msoGroup = 6, msoLinkedOLEObject = 10, msoLinkedPicture = 11, msoPicture = 13, msoPlaceholder = 14, msoTextBox = 17, msoCanvas = 20 }
	public enum MsoTargetBrowser { msoTargetBrowserIE4 = 2 }
	public enum MsoZOrderCmd { msoBringToFront = 0, msoSendToBack = 1, msoBringForward = 2, msoSendBackward = 3, msoBringInFrontOfText = 4, msoSendBehindText = 5 }
	public enum MsoArrowheadLength { msoArrowheadLengthMixed = -2, msoArrowheadShort = 1, msoArrowheadLengthMedium = 2, msoArrowheadLong = 3 }
	public enum MsoArrowheadStyle { msoArrowheadStyleMixed = -2, msoArrowheadNone = 1, msoArrowheadTriangle = 2 }
	public enum MsoArrowheadWidth { msoArrowheadWidthMixed = -2, msoArrowheadNarrow = 1, msoArrowheadWidthMedium = 2, msoArrowheadWide = 3 }
	public enum MsoLineDashStyle { msoLineDashStyleMixed = -2, msoLineSolid = 1, msoLineDash = 4 }
	public enum MsoPatternType { msoPatternMixed = -2, msoPattern10Percent = 2 }
	public enum MsoLineStyle { msoLineStyleMixed = -2, msoLineSingle = 1 }
	public enum MsoHyperlinkType { msoHyperlinkRange = 0, msoHyperlinkShape = 1, msoHyperlinkInlineShape = 2 }
}
