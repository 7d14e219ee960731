/*
 * Builds the text, level, kind and error code of a presentation compression exception from a boxed
 * exception-type enum and optional extra text. Each constructor hands the base class a full
 * message, made of a standard header plus the type's detail text. It then calls
 * SetExceptionPropertys, which rebuilds the detail text on its own for the UI and copies the log
 * paths. Every BuildExpDetails overload funnels into the ref-struct version. That version picks
 * its branch by the runtime type of the boxed value.
 */
using System;
using JaltaTia.CommonLibrary.CompEngineUtil;
using JaltaTia.PPTCompLibrary.Compression;









namespace JaltaTia.PPTCompLibrary.Globals
{
    /// <summary>
    /// Exception whose message and level come from its type enum; the log paths are copied from
    /// CompressionConfig when it is built.
    /// </summary>
    [Serializable()]
    class PPTException : CEngineException
    {
        #region Constructors
        /// <summary>
        /// Plain alias that forwards to BuildExceptionMessage with the same arguments.
        /// </summary>
        public static string BuildExpMessage(object myExpType, string strExtendedInfo)
        {
            return BuildExceptionMessage(myExpType, strExtendedInfo);
        }

        public static string BuildExceptionMessage(object myExpType, string strExtendedInfo)
        {
            // The header reads CompressionConfig.InputPresentation when the exception is built, so
            // it names whichever presentation is configured at that moment.
            string strMessage = CEngineException.BuildStandardExceptionHeader(myExpType, CompressionConfig.InputPresentation, "Presentation");
            strMessage += BuildExpDetails(myExpType, strExtendedInfo);
            return strMessage;
        }

        /// <summary>
        /// Fills expDetailStruct with level and type as well as returning text. Common fatal and
        /// recoverable types are handled by the base class, PPT types here; an unknown type leaves
        /// the message empty.
        /// </summary>
        public static string BuildExpDetails(object myExpTypeObj, string strExtendedInfo, ref ExpDetailStruct expDetailStruct)
        {

            // Starting empty means an unlisted enum value, or an object of any other type, yields
            // no detail text, or only " : " plus the extra text.
            string strMessage = "";

            //Set default
            expDetailStruct.enErrorType = ExceptionType.NonSSCFExceptionBased;

            // Checks run in order on the boxed value. A value of some other enum type matches no
            // branch, so the level keeps whatever the caller's struct held.
            if (myExpTypeObj is CEngineFatalExpType)
            {
                CEngineFatalExpType myExpType = (CEngineFatalExpType)myExpTypeObj;
                strMessage = GetFatalCommonExpMessage(myExpType,"Presentation", ref expDetailStruct);
            }
            else if (myExpTypeObj is CEngineRecoverableExpType)
                {
                    CEngineRecoverableExpType myExpType = (CEngineRecoverableExpType)myExpTypeObj;
                    strMessage = GetRecoverableCommonExpMessage(myExpType, "Presentation", ref expDetailStruct);

                }
                else if (myExpTypeObj is PPTFatalExpType)
                    {
                        PPTFatalExpType myExpType = (PPTFatalExpType)myExpTypeObj;
                        // The level is set before the switch, so a PPTFatalExpType value with no
                        // case still reports Fatal, with empty text. The PPT branches set no error
                        // code, so strErrorCode keeps the caller's value.
                        expDetailStruct.enErrorLevel = ExceptionLevel.Fatal;

                        switch (myExpType)
                        {
                            case PPTFatalExpType.PresentationCantBeModified:
                                strMessage = "Presentation Cannot be modfied by PowerPoint. It may contain embedded fonts which cause PowerPoint to open it as read only.";
                                break;
                            case PPTFatalExpType.MasterLinkMismatch:
                                strMessage = "PowerPoint Master count and HTML Master count do not match";
                                break;


                        }
                    }
                    else if (myExpTypeObj is PPTRecoverableExpType)
                        {
                            PPTRecoverableExpType myExpType = (PPTRecoverableExpType)myExpTypeObj;
                            // As with the fatal branch, the Recoverable level is set even for a
                            // value the switch does not list.
                            expDetailStruct.enErrorLevel = ExceptionLevel.Recoverable;
                            switch (myExpType)
                            {
                                // The first three recoverable cases append to the message and the
                                // rest assign it; both start from an empty string.
                                case PPTRecoverableExpType.FailedToOpenSlideHTML:
                                    strMessage += "Failed to save open HTML index file.";
                                    break;
                                case PPTRecoverableExpType.FailedToParseSlideHTML:
                                    strMessage += "Failed to parse HTML.";
                                    break;

                                case PPTRecoverableExpType.FailedToAddShapeToHashTable :
                                    strMessage += "Shape already added to HashTable.";
                                    break;
                                case PPTRecoverableExpType.ShapeNotFoundInCollection:
                                    strMessage = "Failed to find shape in shape collection.";
                                    break;
                                case PPTRecoverableExpType.FailedToCompressSlide:
                                    strMessage = "Failed to compress slide.";
                                    break;
                                case PPTRecoverableExpType.FailedToRegroupShape:
                                    strMessage = "Failed to regroup shape.";
                                    break;
                            }
                        }

            // Extra detail is added after " : " only when it is non-empty, so a null value is
            // added too.
            if (strExtendedInfo != "")
            {
                // Example: FailedToCompressSlide with "Slide 3" gives "Failed to compress slide. :
                // Slide 3".
                strMessage = strMessage + " : " + strExtendedInfo;
            }
            return strMessage;
        }

        public static string BuildExpDetails(object myExpTypeObj)
        {
            ExpDetailStruct expDetailStruct = new ExpDetailStruct();
            // The level, type and code written into this local struct are dropped; only the text
            // is returned.
            return BuildExpDetails(myExpTypeObj, "", ref expDetailStruct);
        }

        public static string BuildExpDetails(object myExpTypeObj, ref ExpDetailStruct expDetailStruct)
        {
            return BuildExpDetails(myExpTypeObj, "", ref expDetailStruct);
        }

        public static string BuildExpDetails(object myExpTypeObj, string strExtendedInfo)
        {
            ExpDetailStruct expDetailStruct = new ExpDetailStruct();
            return BuildExpDetails(myExpTypeObj, strExtendedInfo, ref expDetailStruct);
        }
        #endregion



        #region Private methods

        /// <summary>
        /// The UI message is built without extended info, so it holds only the text for the type.
        /// </summary>
        private void SetExceptionPropertys(object myExpType)
        {

            ExpDetailStruct expDetailStruct = new ExpDetailStruct();
            // Empty extra text keeps strUIMessage to the type's own text, while the base Message
            // built in the constructor also carries the header and extra text.
            strUIMessage = BuildExpDetails(myExpType, ref expDetailStruct);
            strKBErrorCode = expDetailStruct.strErrorCode;
            enExceptionLevel = expDetailStruct.enErrorLevel;
            enExceptionType = expDetailStruct.enErrorType;
            // The log paths are copied at construction, so a later change to CompressionConfig
            // does not reach an exception that already exists.
            strErrorLogDir = CompressionConfig.strErrorLogDir;
            strKnownErrorLogPath = CompressionConfig.strKnownErrorLogPath;
            strUnknownErrorLogPath = CompressionConfig.strUnknownErrorLogPath;

        }

        public PPTException(object myExpType)
            : base(PPTException.BuildExceptionMessage(myExpType, ""))
        {
            // The base constructor runs first with the full message, then the properties are
            // filled, so the detail text is built twice per exception.
            SetExceptionPropertys(myExpType);
        }

        public PPTException(object myExpType, string strExtendedInfo)
            : base(PPTException.BuildExceptionMessage(myExpType, strExtendedInfo))
        {

            SetExceptionPropertys(myExpType);

        }

        public PPTException(object myExpType, Exception expInner)
            : base(PPTException.BuildExceptionMessage(myExpType, ""), expInner)
        {
            SetExceptionPropertys(myExpType);
        }

        public PPTException(object myExpType, Exception expInner, string strExtendedInfo)
            : base(PPTException.BuildExceptionMessage(myExpType, strExtendedInfo), expInner)
        {
            // Like the other constructors, this one gets its level, kind and log paths only from
            // this call, after the base has stored the message and inner exception.
            SetExceptionPropertys(myExpType);
        }
        #endregion
    }
}
