/*
 * Mirrors the Win32 DLLVERSIONINFO structures in sequential layout so they marshal field for
 * field.
 */
namespace System.Runtime.InteropServices.APIs
{
	public class APIsStructs
	{
		[StructLayout(LayoutKind.Sequential)]
		public struct DLLVERSIONINFO
		{
			/// <summary>
			/// The native side reads this as the struct's size in bytes.
			/// </summary>
			public int cbSize;
			public int dwMajorVersion;
			public int dwMinorVersion;
			public int dwBuildNumber;
			public int dwPlatformID;
		}

		[StructLayout(LayoutKind.Sequential)]
		public struct DLLVERSIONINFO2
		{
			public DLLVERSIONINFO info1;
			public int dwFlags;
			public ulong ullVersion;
		}
	}
}
