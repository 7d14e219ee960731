using System;

namespace JaltaTia.CommonLibrary.LocalMachine
{
	public class OSInfo
	{
		/// <summary>
		/// Names the operating system, e.g. "Microsoft Windows NT 5.1.2600 Service Pack 2" or
		/// "Unix 6.1.0.0".
		/// </summary>
		public static string GetOSProductType()
		{
			return Environment.OSVersion.VersionString;
		}
	}
}
