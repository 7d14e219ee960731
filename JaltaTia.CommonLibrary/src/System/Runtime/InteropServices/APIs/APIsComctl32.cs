/*
 * Reads the major version of Comctl32.dll by calling its exported DllGetVersion through P/Invoke.
 */
using System.Runtime.InteropServices;

namespace System.Runtime.InteropServices.APIs
{
    public class APIsComctl32
    {
        // Declare the DllGetVersion function exported by Comctl32.dll
        [DllImport("Comctl32.dll", CharSet = CharSet.Auto)]
        private static extern int DllGetVersion(ref APIsStructs.DLLVERSIONINFO2 pdvi);

        public static int GetMajorVersion()
        {
            // https://msdn.microsoft.com/en-us/library/windows/desktop/bb759799(v=vs.85).aspx
            // https://msdn.microsoft.com/en-us/library/windows/desktop/bb773754(v=vs.85).aspx
            APIsStructs.DLLVERSIONINFO2 info = new APIsStructs.DLLVERSIONINFO2();
            // cbSize tells the DLL which structure size it was given; the size of the whole
            // extended structure is written into its first member.
            info.info1.cbSize = Marshal.SizeOf(typeof(APIsStructs.DLLVERSIONINFO2));
            // The return code is not checked; the structure starts out zeroed, so a field the call
            // does not fill reads as 0.
            DllGetVersion(ref info);
            return info.info1.dwMajorVersion;
        }
    }
}
