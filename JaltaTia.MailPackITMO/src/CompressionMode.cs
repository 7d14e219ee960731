namespace JaltaTia.MailPackITMO
{
	/// <summary>
	/// What the add-in does with a mail's attachments on send. Kept in mptconfig.xml as its number.
	/// </summary>
	public enum CompressionMode
	{
		ZipOnly = 0,
		OptimiseOnly = 1,
		OptimiseAndZip = 2
	}
}
