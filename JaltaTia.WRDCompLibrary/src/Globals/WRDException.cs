/*
 * Builds the message text, error code and severity for exceptions raised by the Word compression
 * library. A caller passes a value from one of four enum types. The common fatal and recoverable
 * types are resolved by CEngineException helpers, while the Word-specific recoverable and fatal
 * types are mapped here to fixed text and a code. Each constructor first gives the base class a
 * message made of the standard header, built from CompressionConfig.InputDocument, followed by
 * those details. SetExceptionPropertys then runs the same lookup again to copy the code, level,
 * type and log paths onto the exception.
 */
using System;
using JaltaTia.CommonLibrary.CompEngineUtil;
using JaltaTia.WRDCompLibrary.Globals;
using JaltaTia.WRDCompLibrary.Compression;

namespace JaltaTia.WRDCompLibrary.Globals
{
	[Serializable]
	internal class WRDException : CEngineException
	{
		/// <summary>
		/// Same as the two-argument overload with empty extended info, so only the header and the
		/// detail text appear.
		/// </summary>
		public static string BuildExceptionMessage(object myExpType) {
			return BuildExceptionMessage(myExpType, "");
		}

		/// <summary>
		/// The header comes first and the details follow. The header reads the static
		/// CompressionConfig.InputDocument, so it reflects whatever value that field holds when the
		/// exception is built.
		/// </summary>
		public static string BuildExceptionMessage(object myExpType, string strExtendedInfo) {
			string strGeneratedMessage = CEngineException.BuildStandardExceptionHeader(myExpType, CompressionConfig.InputDocument, "Document");
			strGeneratedMessage = strGeneratedMessage + BuildExpDetails(myExpType, strExtendedInfo);
			return strGeneratedMessage;
		}

		//Send in a newly declared ExpDetailStruct and return it populated
		public static string BuildExpDetails(object myExpTypeObj, string strExtendedInfo, ref ExpDetailStruct expDetailStruct) {
			string strExpDetails = "";
			// The type is reset to none on entry. Level and code are written only by the branch
			// that matches, so an object of none of the four enum types returns empty text and
			// leaves those fields as passed in. A Word-specific value with no case sets only the
			// level.
			expDetailStruct.enErrorType = ExceptionType.ExceptionTypeNone;

			// The common enum types are checked first and resolved by the base class, which fills
			// the struct through the same ref parameter under the "Document" label.
			if(myExpTypeObj is CEngineFatalExpType) {
				strExpDetails = CEngineException.GetFatalCommonExpMessage(myExpTypeObj, "Document", ref expDetailStruct);
			}
			else if(myExpTypeObj is CEngineRecoverableExpType) {
				strExpDetails = CEngineException.GetRecoverableCommonExpMessage(myExpTypeObj, "Document", ref expDetailStruct);
			}
			else if(myExpTypeObj is WRDRecoverableExpType) {
				WRDRecoverableExpType myExpType = (WRDRecoverableExpType) myExpTypeObj;
				expDetailStruct.enErrorLevel = ExceptionLevel.Recoverable;
				switch(myExpType) {
					case WRDRecoverableExpType.InlineShapeMatchHTML:
						strExpDetails = "Failed to match inline shape HTML count with Word objects";
						expDetailStruct.strErrorCode = "WRD0001";
						break;
					case WRDRecoverableExpType.InvalidTextFrameDivMatchCount:
						strExpDetails = "Invalid TextFrame DIV match count.";
						expDetailStruct.strErrorCode = "WRD0002";
						break;
					case WRDRecoverableExpType.InvalidTextFrameVShapeMatchCount:
						strExpDetails = "Invalid TextFrame VShape match count.";
						expDetailStruct.strErrorCode = "WRD0003";
						break;
					case WRDRecoverableExpType.NoTextFrameMatches:
						strExpDetails = "No matches could be found for Textframe.";
						expDetailStruct.strErrorCode = "WRD0004";
						break;
					case WRDRecoverableExpType.ShapeWrappedAsInline:
						strExpDetails = "Failed to compress shape.  Shape is wrapped as an InlineShape.";
						expDetailStruct.strErrorCode = "WRD0005";
						break;
					case WRDRecoverableExpType.ShapePositionInfoInvalid:
						strExpDetails = "Failed to compress shape.  Shape position info not valid.";
						expDetailStruct.strErrorCode = "WRD0006";
						break;
					case WRDRecoverableExpType.InlineWithFill:
						strExpDetails = "Failed to compress InlineShape.  Inline has a fill.";
						expDetailStruct.strErrorCode = "WRD0013";
						break;
					case WRDRecoverableExpType.InlineWithLine:
						strExpDetails = "Failed to compress InlineShape.  Inline has a border line.";
						expDetailStruct.strErrorCode = "WRD0014";
						break;
					case WRDRecoverableExpType.ScalingShapeFailedOnScaleHeight:
						strExpDetails = "Failed to scale shape, ScaleWidth/Height failed.";
						expDetailStruct.strErrorCode = "WRD0007";
						break;
					case WRDRecoverableExpType.ScalingInlineFailed:
						strExpDetails = "Failed to scale Inline Shape.";
						expDetailStruct.strErrorCode = "WRD008";
						break;
					case WRDRecoverableExpType.ScalingInlineWithDialogsFailed:
						strExpDetails = "Failed to scale Inline Shape using Dialogs.  ScaleWidth/ScaleHeight = 0.0F";
						expDetailStruct.strErrorCode = "WRD0009";
						break;
					case WRDRecoverableExpType.FailedToPickUpShapeAtributes:
						strExpDetails = "Failed to pickup Shape properties.  This is a known problem with Office XP, if you have it installed, try upgrading to Office 2003 or later.";
						expDetailStruct.strErrorCode = "WRD0010";
						break;
					case WRDRecoverableExpType.FailedToCutAndPasteShape:
						strExpDetails = "Failed to Cut and Paste Shape.";
						expDetailStruct.strErrorCode = "WRD0015";
						break;
					case WRDRecoverableExpType.FailedToCompressTextFrame:
						strExpDetails = "Failed to compress Textframe.";
						expDetailStruct.strErrorCode = "WRD0011";
						break;
					case WRDRecoverableExpType.FailedCompressHeaderFooter:
						strExpDetails = "Failed to compress header/footer.";
						expDetailStruct.strErrorCode = "WRD0012";
						break;
				}
			} else if(myExpTypeObj is WRDFatalExpType) {
				WRDFatalExpType myExpType = (WRDFatalExpType) myExpTypeObj;
				expDetailStruct.enErrorLevel = ExceptionLevel.Fatal;
				expDetailStruct.enErrorType = ExceptionType.ExceptionTypeNone;
				switch(myExpType) {
					case WRDFatalExpType.CantDisplayOrPrintPictureMsgBoxOccured:
						strExpDetails = "Microsoft Word became unstable and the compress process has been stopped. If you have Office XP installed, try upgrading to Office 2003 or 2007 and recompressing the document.";
						expDetailStruct.strErrorCode = "WRDF0001";
						break;
				}
			}

			// Extended info is appended after two spaces. For example, "Failed to compress
			// Textframe." with "Frame 3" becomes "Failed to compress Textframe.  Frame 3". An
			// empty string adds nothing.
			if(strExtendedInfo != "") {
				strExpDetails = strExpDetails + "  " + strExtendedInfo;
			}

			return strExpDetails;
		}

		/// <summary>
		/// These overloads create a throwaway struct for callers that need only the text.
		/// </summary>
		public static string BuildExpDetails(object myExpTypeObj) {
			ExpDetailStruct expDetailStruct = new ExpDetailStruct();
			return BuildExpDetails(myExpTypeObj, "", ref expDetailStruct);
		}

		public static string BuildExpDetails(object myExpTypeObj, ref ExpDetailStruct expDetailStruct) {
			return BuildExpDetails(myExpTypeObj, "", ref expDetailStruct);
		}

		public static string BuildExpDetails(object myExpTypeObj, string strExtendedInfo) {
			ExpDetailStruct expDetailStruct = new ExpDetailStruct();
			return BuildExpDetails(myExpTypeObj, strExtendedInfo, ref expDetailStruct);
		}

		/// <summary>
		/// This runs the detail lookup again without extended info, so strUIMessage holds only the
		/// detail text, while the base Message holds the header, details and extended info. The
		/// code, level and type come from the filled struct, and the three log paths are copied
		/// from the static CompressionConfig at construction time.
		/// </summary>
		private void SetExceptionPropertys(object myExpType) {
			ExpDetailStruct expDetailStruct = new ExpDetailStruct();
			strUIMessage = BuildExpDetails(myExpType, ref expDetailStruct);
			strKBErrorCode = expDetailStruct.strErrorCode;
			enExceptionLevel = expDetailStruct.enErrorLevel;
			enExceptionType = expDetailStruct.enErrorType;
			strErrorLogDir = JaltaTia.WRDCompLibrary.Compression.CompressionConfig.strErrorLogDir;
			strKnownErrorLogPath = JaltaTia.WRDCompLibrary.Compression.CompressionConfig.strKnownErrorLogPath;
			strUnknownErrorLogPath = JaltaTia.WRDCompLibrary.Compression.CompressionConfig.strUnknownErrorLogPath;
		}

		/// <summary>
		/// Every constructor follows the same order: the base receives the full message, then
		/// SetExceptionPropertys fills the remaining fields. The inner-exception overloads also
		/// pass expInner to the base.
		/// </summary>
		public WRDException(object myExpType) : base(BuildExceptionMessage(myExpType)) {
			SetExceptionPropertys(myExpType);
		}

		public WRDException(object myExpType, string strExtendedInfo) : base(BuildExceptionMessage(myExpType, strExtendedInfo)) {
			SetExceptionPropertys(myExpType);
		}

		public WRDException(object myExpType, Exception expInner) : base(BuildExceptionMessage(myExpType), expInner) {
			SetExceptionPropertys(myExpType);
		}

		public WRDException(object myExpType, Exception expInner, string strExtendedInfo) : base(BuildExceptionMessage(myExpType, strExtendedInfo), expInner) {
			SetExceptionPropertys(myExpType);
		}
	}

}
