/*
 * Defines the two sets of compression-engine error kinds, fatal and recoverable, and an exception
 * type that turns them into user-facing text and error codes and decides whether to log itself. A
 * caller passes an error kind and a ref ExpDetailStruct to one of the static message methods. That
 * method fills in the struct's level and code and returns the message, which
 * BuildStandardExceptionHeader can prefix with the file name. An exception instance then calls
 * ThrowAndLogIfRequired or LogIfRequired, which read the level, type and log path fields to choose
 * a log file or skip logging.
 */
using System;
using JaltaTia.CommonLibrary.GUI.Util;

namespace JaltaTia.CommonLibrary.CompEngineUtil
{
	/// <summary>
	/// Kinds that the fatal message method maps to text and CE_F codes; only kinds with a matching
	/// switch case get a message.
	/// </summary>
	public enum CEngineFatalExpType
	{
		Unknown,
		FailedToCreateTempDir,
		FailedToDeleteTempDir,
		UnknownErrorAtStartup,
		FailedToMakeReadOnly,
		FailedToInputCopyLocal,
		FailedToCompress,
		InputFileDoesntExists,
		ApplicationAlreadyRunning,
		FailedToSaveOutput,
		FailedToCompressHTML,
		ExtTypeInvalid,
		FailedToOpenInput,
		OfficeVersionInvalid,
		FailedToSaveHTML,
		FailedToParseHTML,
		FailedToResetInput,
		FailedToCloseInput,
		InputFileProtected,
		InputFileReadOnly,
		AbandoningCompression
	}
	/// <summary>
	/// Kinds that the recoverable message method maps to text and CE_R codes.
	/// </summary>
	public enum CEngineRecoverableExpType
	{
		Unknown,
		FailedToMatchShape,
		FailedToMatchGroupedShape,
		HasTransColour,
		InvalidOLEType,
		RotatedPicRect,
		ScalingFailed,
		InputImageDoesntExist,
		ICLUncompressable,
		ICLFailed,
		ICLTimedOut,
		OutputImageDoesntExist,
		ScalingFailedInvalidFullSize,
		GetVitals,
		TinyPicture,
		PictureOnlyOption,
		PictureWithShadow,
		PictureWith3D,
		PictuteWithFilledPicRect,
		FailedToCompressGroupShape,
		ScalingShapeFailed
	}

	/// <summary>
	/// The ExceptionLevel and ExceptionType stored here drive LogIfRequired's choice between the
	/// known and unknown error logs.
	/// </summary>
	[Serializable]
	public class CEngineException : Exception
	{
		/// <summary>
		/// Message and knowledge-base code held for display; the constructors shown leave them
		/// unset and only the properties read them.
		/// </summary>
		protected	string			strUIMessage;
		protected	string			strKBErrorCode;
		/// <summary>
		/// Level and type are read through the properties by LogIfRequired to decide whether, and
		/// where, to log.
		/// </summary>
		protected	ExceptionLevel	enExceptionLevel;
		protected	ExceptionType	enExceptionType;
		
		// Error Log Path fields
		protected	string	strErrorLogDir;
		/// <summary>
		/// Log file names passed with strErrorLogDir to CommonUtil.LogError, one for known and one
		/// for unknown errors.
		/// </summary>
		protected	string	strKnownErrorLogPath;			
		protected	string	strUnknownErrorLogPath;			

		#region	Public Properties
		public string UIMessage
		{
			get { return strUIMessage; }
		}
		public string ErrorCode
		{
			get{return strKBErrorCode;}
		}
		public ExceptionLevel ExceptionLevel
		{
			get { return enExceptionLevel; }
		}
		public ExceptionType ExceptionType
		{
			get { return enExceptionType; }
		}
		#endregion Public Properties

		/// <summary>
		/// Both constructors set only the base message and inner exception, and none of the
		/// protected fields.
		/// </summary>
		public CEngineException(string message)
			: base(message)
		{}
		public CEngineException(string message, Exception expInner)
			: base(message,expInner)
		{}
		// HELPER METHODS
		public static string BuildStandardExceptionHeader(object myExpType, string strInputFile, string strFileType)
		{
			string strFinalMessage = "";
			// An empty file name gives an empty header, so callers can always concatenate the
			// result. Any other value, null included, builds the header. For example, a fatal kind
			// with "a.doc" and "Document" gives "A fatal error has occurred while compressing
			// document : a.doc" followed by two line breaks and "Details : ".
			if (strInputFile!="")
			{				
				// Any object that is not a CEngineFatalExpType, whatever its type, is worded as
				// recoverable.
				if (myExpType is CEngineFatalExpType)
				{ strFinalMessage += "A fatal error "; }
				else 
				{ strFinalMessage += "A recoverable error "; }

				strFinalMessage += string.Format("has occurred while compressing {0} : {1} \r\n\r\nDetails : ",
					strFileType.ToLower(),strInputFile);
			}			
			return strFinalMessage;
		}

		// Fatal Exception Msgs
		public static string	GetFatalCommonExpMessage(object myExpTypeObj, string strFileType, ref ExpDetailStruct expDetailStruct)
		{
			string strFinalMessage				= "";
			// strFileType is lowered before the type check, so a null file type throws even for
			// objects that are not fatal kinds.
			string strLowerCaseFileType			= strFileType.ToLower();

			// Has this Exception been Handled?
			if (myExpTypeObj is CEngineFatalExpType)
			{
				CEngineFatalExpType myExpType	= (CEngineFatalExpType)myExpTypeObj;
				// The level is set to Fatal before the switch, so kinds without a case still come
				// back as Fatal, with an empty message and an unchanged code.
				expDetailStruct.enErrorLevel	= ExceptionLevel.Fatal;

			    // Find the expception type
				switch(myExpType)
				{
					//Fatal Errors
					case CEngineFatalExpType.OfficeVersionInvalid:
						// Unlike the other cases, this text comes from AppBase.AppProductType
						// rather than from the file type.
						strFinalMessage			= AppBase.AppProductType + " is only compatible with Office XP(2002) or higher.  Please update your Microsoft Office version";
						expDetailStruct.strErrorCode = "CE_F0001";
						break;
					case CEngineFatalExpType.FailedToCreateTempDir:
						strFinalMessage = "Failed to refresh application temp directory.  Ensure that is or any of its subfolders / files are not in use.";
						expDetailStruct.strErrorCode = "CE_F0002";
						break;
					// Shares CE_F0002 with FailedToCreateTempDir, so this code alone does not tell
					// a create failure from a delete failure.
					case CEngineFatalExpType.FailedToDeleteTempDir:
						strFinalMessage = "Failed to delete application temp directory.  Ensure that is or any of its subfolders / files are not in use.";
						expDetailStruct.strErrorCode = "CE_F0002";
						break;
					case CEngineFatalExpType.FailedToMakeReadOnly:
						// With "Presentation" this reads "Failed to make input presentation read
						// only. Ensure that write permissions are set for the directory containing
						// the presentation."
						strFinalMessage				= string.Format("Failed to make input {0} read only. Ensure that write permissions are set for the directory containing the {1}.",
							strLowerCaseFileType,strLowerCaseFileType);
						expDetailStruct.strErrorCode = "CE_F0003";
						break;
					case CEngineFatalExpType.FailedToInputCopyLocal:
						strFinalMessage				= "Failed to copy " + strLowerCaseFileType + " to local directory";
						expDetailStruct.strErrorCode = "CE_F0004";
						break;
					case CEngineFatalExpType.InputFileDoesntExists:
						strFinalMessage				= "Input " + strLowerCaseFileType + " does not exist";
						expDetailStruct.strErrorCode = "CE_F0005";
						break;
					case CEngineFatalExpType.FailedToOpenInput:
						strFinalMessage				= string.Format("Failed to open input {0}. Error may be caused by {1} being passworded.  Attempt to open manually first.",strLowerCaseFileType,strLowerCaseFileType);
						expDetailStruct.strErrorCode = "CE_F0014";
						break;
					case CEngineFatalExpType.FailedToSaveOutput:
						expDetailStruct.strErrorCode = "CE_F0006";
						strFinalMessage				= "Failed to save output " + strLowerCaseFileType;
						break;
					case CEngineFatalExpType.FailedToSaveHTML:
						expDetailStruct.strErrorCode = "CE_F0007";
						strFinalMessage				= "Failed to save " + strLowerCaseFileType + " to HTML";
						break;
					case CEngineFatalExpType.FailedToParseHTML:
						expDetailStruct.strErrorCode = "CE_F0008";
						strFinalMessage				= "Failed to analyse HTML";
						break;
					case CEngineFatalExpType.FailedToResetInput:
						expDetailStruct.strErrorCode = "CE_F0009";
						strFinalMessage				= "Failed to reset the input " + strLowerCaseFileType;
						break;
					case CEngineFatalExpType.FailedToCloseInput:
						expDetailStruct.strErrorCode = "CE_F0010";
						strFinalMessage				= "Failed to close the input " + strLowerCaseFileType;
						break;
					case CEngineFatalExpType.InputFileProtected:
						expDetailStruct.strErrorCode = "CE_F0011";
						// These three cases append to the empty string. The protected and
						// read-only cases use strFileType unlowered, so the sentence starts with
						// the caller's capitalisation, for example "Document is protected and cant
						// be modified".
						strFinalMessage				+= strFileType + " is protected and cant be modified";
						break;
					case CEngineFatalExpType.InputFileReadOnly:
						expDetailStruct.strErrorCode = "CE_F0012";
						strFinalMessage				+= strFileType + " is read only and cant be modified";
						break;
					case CEngineFatalExpType.AbandoningCompression:
						expDetailStruct.strErrorCode = "CE_F0013";
						strFinalMessage				+= "Compression was abandoned on current file as it had been active for over 2.00 hrs.  This could be down to a dialog awaiting user input from either Word or PowerPoint.";
						break;
					case CEngineFatalExpType.Unknown:
						expDetailStruct.strErrorCode = "CE_F9999";
						strFinalMessage				= "An unknown error has occured.";
						// Only the Unknown kind sets enErrorType. Every other case leaves whatever
						// type the caller's struct already held, and that type later decides which
						// log LogIfRequired writes to.
						expDetailStruct.enErrorType  = ExceptionType.Unknown;
						break;
					// UnknownErrorAtStartup, FailedToCompress, ApplicationAlreadyRunning,
					// FailedToCompressHTML and ExtTypeInvalid reach this branch and return an
					// empty message.
					default:
						break;
				} // end switch	
			} // end if
			// Returns an empty string, with the struct left untouched, when the object is not a
			// fatal kind.
			return strFinalMessage;
		}

		// Recoverable Exception Msgs
		public static string	GetRecoverableCommonExpMessage(object myExpTypeObj, string strFileType, ref ExpDetailStruct expDetailStruct)
		{
			string strFinalMessage				= "";

			// Has this Exception been Handled?
			if (myExpTypeObj is CEngineRecoverableExpType)
			{
				CEngineRecoverableExpType myExpType	= (CEngineRecoverableExpType)myExpTypeObj;
				// As in the fatal method, the level is set before the switch, so
				// InputImageDoesntExist, ICLTimedOut and PictureOnlyOption come back as
				// Recoverable with an empty message.
				expDetailStruct.enErrorLevel	= ExceptionLevel.Recoverable;

				// Find the expception type
				switch(myExpType)
				{
					case CEngineRecoverableExpType.FailedToMatchShape:
						strFinalMessage				= "Failed to find Shape in HTML.";
						expDetailStruct.strErrorCode = "CE_R0002";
						break;
					case CEngineRecoverableExpType.FailedToMatchGroupedShape:
						strFinalMessage				= "Grouped Shape ID cant be matched in HTML.";
						expDetailStruct.strErrorCode = "CE_R0006";
						break;
					case CEngineRecoverableExpType.HasTransColour:
						strFinalMessage				= "Shape has a transparent colour, or is not a valid OLE Shape.";
						expDetailStruct.strErrorCode = "CE_R0009";
						break;
					case CEngineRecoverableExpType.InvalidOLEType:
						strFinalMessage				= "Shape is not a valid OLE Shape.";
						expDetailStruct.strErrorCode= "CE_R0010";
						break;
					case CEngineRecoverableExpType.RotatedPicRect:
						strFinalMessage				= "Shape is rotated and has a picture fill color associated with it.";
						expDetailStruct.strErrorCode = "CE_R0022";
						break; 
					case CEngineRecoverableExpType.PictuteWithFilledPicRect:
						strFinalMessage				= "Picture has Picture Fill asociated with it, cant handle both at once..";
						expDetailStruct.strErrorCode = "CE_R0025";
						break;
					case CEngineRecoverableExpType.PictureWith3D:
						strFinalMessage				= "Picture has 3D options associated with it";
						expDetailStruct.strErrorCode= "CE_R0023";
						break;
					case CEngineRecoverableExpType.PictureWithShadow:
						strFinalMessage				= "Picture has Shadow options associated with it";
						expDetailStruct.strErrorCode= "CE_R0024";
						break;
					case CEngineRecoverableExpType.TinyPicture:
						strFinalMessage				= "Tiny Picture, not worth compressing";
						expDetailStruct.strErrorCode = "CE_R0026";
						break;
					case CEngineRecoverableExpType.ScalingFailed:
						strFinalMessage				= "Failed to scale image to gage max Word Size";
						expDetailStruct.strErrorCode = "CE_R0011";
						break;
					case CEngineRecoverableExpType.ScalingShapeFailed:
						strFinalMessage				= "Failed to scale Shape to find max Word Size";
						expDetailStruct.strErrorCode = "CE_R0014";
						break;
					case CEngineRecoverableExpType.ScalingFailedInvalidFullSize:
						strFinalMessage				= "Failed to scale Inline Shape.  Width / Height > 350%, possible WMZ";
						expDetailStruct.strErrorCode = "CE_R0013";
						break;
					case CEngineRecoverableExpType.ICLUncompressable:
						strFinalMessage				= "ICL deemed image to be uncompresable.  Could be due to; high dpi (>1000), high res wmz, low dpi (<1)";
						expDetailStruct.strErrorCode = "CE_R0017";
						break;
					case CEngineRecoverableExpType.ICLFailed:
						strFinalMessage				= "Failed to compress image, Image Compression Library failed.";
						expDetailStruct.strErrorCode = "CE_R0018";
						break;
					case CEngineRecoverableExpType.OutputImageDoesntExist:
						strFinalMessage				= "Failed to open compressed image";
						expDetailStruct.strErrorCode = "CE_R0019";
						break;
					case CEngineRecoverableExpType.GetVitals:
						strFinalMessage				= "Failed to compress shape.  Could not get shape propertys.";
						expDetailStruct.strErrorCode = "CE_R0020";
						break;
					case CEngineRecoverableExpType.FailedToCompressGroupShape:
						strFinalMessage				= "Failed to compress Grouped Shape.";
						expDetailStruct.strErrorCode = "CE_R0021";
						break;
					case CEngineRecoverableExpType.Unknown:
						strFinalMessage				= "An unknown error has occured";
						expDetailStruct.strErrorCode = "CE_R9999";
						// Marking the struct Unknown routes the error to the unknown log whatever
						// the debugging setting, whereas known recoverable errors are logged only
						// while compression debugging is on.
						expDetailStruct.enErrorType  = ExceptionType.Unknown;						
						break;
					default:
						break;
				}
			} // end if
			// Non-recoverable objects, including fatal kinds, get an empty string and an unchanged
			// struct, so a caller can try both methods in turn.
			return strFinalMessage;
		}

		/// <summary>
		/// Throwing and catching this instance gives it a stack trace before it is logged. The
		/// catch swallows it, so the method returns normally and the caller must stop its own work
		/// if that is needed.
		/// </summary>
		public void		ThrowAndLogIfRequired()
		{
			// Throw it, so that we can catch it aswel
			try
			{	throw this;	}
			catch (CEngineException ceExp)
			{
				this.LogIfRequired(ceExp);
			} 
		}

		#region Unify exception Message Creation
		/// <summary>
		/// Unknown-type errors are always logged to the unknown log. Known fatal errors are logged
		/// to the known log, and known recoverable ones only when
		/// CommonUtil.PerformCompressionDebugging is true. Any other combination is not logged.
		/// </summary>
		private void	LogIfRequired(CEngineException ceExp)
		{
			if (ExceptionType == ExceptionType.Unknown)
			{
				CommonUtil.LogError(ceExp, strErrorLogDir, strUnknownErrorLogPath);
			}
			// Known errors : Are they Fatal or Debugging on
			else if(this.ExceptionLevel == ExceptionLevel.Fatal || (this.ExceptionLevel == ExceptionLevel.Recoverable && CommonUtil.PerformCompressionDebugging))
			{
				CommonUtil.LogError(ceExp, strErrorLogDir, strKnownErrorLogPath);
			}
		}
		/// <summary>
		/// Logs this instance without throwing it, so an exception that was never thrown is logged
		/// without a stack trace.
		/// </summary>
		public void	LogIfRequired()
		{
			LogIfRequired(this);
		}
		#endregion Unify exception Message Creation

	}
}
