using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace JaltaTia.CommonLibrary.GUI.Components
{
    /// <summary>
    /// Thin wrapper over the shell icon lookup; the flag constants are combined with a bitwise OR
    /// and passed as uFlags.
    /// </summary>
    class Win32
    {
        public const uint SHGFI_ICON = 0x100;
        /// <summary>
        /// Large is the zero value, so leaving out SHGFI_SMALLICON selects the large icon.
        /// </summary>
        public const uint SHGFI_LARGEICON = 0x0; // 'Large icon
        public const uint SHGFI_SMALLICON = 0x1; // 'Small icon

        /// <summary>
        /// The struct is passed by ref and the shell writes into it, so cbSizeFileInfo should be
        /// the marshalled size of SHFILEINFO.
        /// </summary>
        [DllImport("shell32.dll", EntryPoint = "SHGetFileInfo")]
        public static extern IntPtr SHGetFileInfo(string pszPath, uint dwFileAttributes, ref SHFILEINFO psfi, uint cbSizeFileInfo, uint uFlags);

        /// <summary>
        /// Frees the icon handle that SHGetFileInfo returns with SHGFI_ICON.
        /// </summary>
        [DllImport("user32.dll")]
        public static extern bool DestroyIcon(IntPtr hIcon);
    }

}
