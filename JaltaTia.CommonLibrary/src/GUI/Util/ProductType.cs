namespace JaltaTia.CommonLibrary.GUI.Util
{
	/// <summary>
	/// The products of the family; a licence file names one of them.
	/// </summary>
	public enum ProductType { ImagePackIT, WordPackIT, PointPackIT, MailPackIT_MO, MailPackIT_PST, MailPackIT_EX, PackITSuite, PackITSuiteAnalyser, FSO_Pro }

	public enum ProductVersionType { Workstation, Server }
}
