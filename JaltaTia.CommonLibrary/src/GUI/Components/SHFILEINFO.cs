using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Security.Permissions;

namespace JaltaTia.CommonLibrary.GUI.Components
{
    // Summary:
    //     Contains information about a file object.
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct SHFILEINFO
    {
        //Summary:
        //     Initializes a new instance of the SHFILEINFO structure.
        //
        //Parameters:
        //  hIcon:
        //     A handle to the icon that represents the object.
        //
        //  iIcon:
        //     The index of the icon image within the system image list.
        //
        //  dwAttributes:
        //     The attributes of the file object.
        //
        //  szDisplayName:
        //     The name of the file as it appears in the Microsoft Windows shell.
        //
        //  szTypeName:
        //     The type of file object.
        public SHFILEINFO(IntPtr hIcon, int iIcon, int dwAttributes, string szDisplayName, string szTypeName)
        {
            // Every field must be assigned before a struct constructor returns, so all five
            // parameters are copied in, even when the caller only needs an empty buffer for
            // SHGetFileInfo to fill.
            this.hIcon = hIcon;
            this.iIcon = iIcon;
            this.dwAttributes = dwAttributes;
            this.szDisplayName = szDisplayName;
            this.szTypeName = szTypeName;
        }
        //
        //Summary:
        //     A handle to the icon that represents the file object.
        public IntPtr hIcon;
        //
        //Summary:
        //     The index of the icon image within the system image list, or -1 on a failure.
        public int iIcon;
        //
        //Summary:
        //     The attributes of the file object.
        public int dwAttributes;
        //
        //Summary:
        //     The displayed name of the object.
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
        public string szDisplayName;
        //
        //Summary:
        //     The type of the file object.
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 80)]
        public string szTypeName;
    }
}
