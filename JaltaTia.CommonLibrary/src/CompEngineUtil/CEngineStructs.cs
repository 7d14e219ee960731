namespace JaltaTia.CommonLibrary.CompEngineUtil
{
	public enum ExceptionLevel { Fatal, Recoverable }

	public enum ExceptionType { ExceptionTypeNone, Unknown, NonSSCFExceptionBased }

	/// <summary>
	/// Filled by the message builders with the code, level and type of an engine exception.
	/// </summary>
	public struct ExpDetailStruct
	{
		public string strErrorCode;
		public ExceptionLevel enErrorLevel;
		public ExceptionType enErrorType;
	}
}
