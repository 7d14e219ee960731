/*
 * Window handles from FindWindow, and child handles from FindWindowEx, feed the other calls:
 * SendMessage with BM_CLICK or WM_CLOSE, SetWindowPos with HWND_TOPMOST, and the focus and text
 * calls.
 */
using System;
using System.Runtime.InteropServices;

namespace JaltaTia.CommonLibrary.WinAPI
{
	/// <summary>
	/// user32 declarations used to find and drive other applications' windows.
	/// </summary>
	public class NativeWIN32
	{
		public const int WM_CLOSE = 0x0010;
		public const int BM_CLICK = 0x00F5;

		/// <summary>
		/// Passed as hWndInsertAfter, -1 makes SetWindowPos place the window above all non-topmost
		/// windows.
		/// </summary>
		public static readonly IntPtr HWND_TOPMOST = new IntPtr(-1);
		/// <summary>
		/// Combined as SWP_NOSIZE | SWP_NOMOVE, SetWindowPos ignores X, Y, cx and cy and changes
		/// only the z-order, with SWP_SHOWWINDOW also showing the window.
		/// </summary>
		public const uint SWP_NOSIZE = 0x0001;
		public const uint SWP_NOMOVE = 0x0002;
		public const uint SWP_SHOWWINDOW = 0x0040;

		[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
		public struct STRINGBUFFER
		{
			/// <summary>
			/// The buffer is fixed at 256 characters, so the nMaxCount given to GetWindowText must
			/// be 256 or less.
			/// </summary>
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
			public string szText;
		}

		[DllImport("user32.dll", CharSet = CharSet.Auto)]
		public static extern IntPtr FindWindow(string lpClassName, string lpWindowName);

		[DllImport("user32.dll", CharSet = CharSet.Auto)]
		public static extern IntPtr FindWindowEx(IntPtr hwndParent, IntPtr hwndChildAfter, string lpszClass, string lpszWindow);

		[DllImport("user32.dll", CharSet = CharSet.Auto)]
		public static extern int GetWindowText(IntPtr hWnd, out STRINGBUFFER ClassName, int nMaxCount);

		[DllImport("user32.dll")]
		public static extern bool SetForegroundWindow(IntPtr hWnd);

		[DllImport("user32.dll")]
		public static extern IntPtr SetFocus(IntPtr hWnd);

		[DllImport("user32.dll", CharSet = CharSet.Auto)]
		public static extern IntPtr SendMessage(IntPtr hWnd, uint Msg, int wParam, int lParam);

		[DllImport("user32.dll")]
		public static extern bool SetWindowPos(IntPtr hWnd, IntPtr hWndInsertAfter, int X, int Y, int cx, int cy, uint uFlags);
	}
}
