using System;

namespace JaltaTia.CommonLibrary.Security
{
	/// <summary>
	/// The file types a PackITSuite licence allows, as bit flags.
	/// </summary>
	[Flags]
	public enum LicenseFileCompressionEnum { JPEG = 1, DOC = 2, PPT = 4, PST = 8 }
}
