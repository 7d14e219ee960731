namespace JaltaTia.CommonLibrary.Compression
{
	/// <summary>
	/// The Office dialogs that MsgBoxKiller can close.
	/// </summary>
	public enum MsgBoxType
	{
		PPTSendRevision,
		PPTPassword,
		WRDConvertFile,
		WRDErrorOpeningLastTime,
		WRDPassword,
		WRDRepair,
		Native,
		DocNotSupported,
		EUAuth,
		CopyOrReadOnly,
		Key_Compatibility_Check_Box
	}
}
