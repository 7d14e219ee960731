using System;
using System.Collections;
using System.IO;
using System.Runtime.InteropServices;
using FILETIME = System.Runtime.InteropServices.ComTypes.FILETIME;

namespace JaltaTia.CommonLibrary.LocalMachine
{
	/// <summary>
	/// Receives a folder path (ending with a separator) and the WIN32_FIND_DATA of its files.
	/// </summary>
	public delegate void delegateMethodWithParameter(string strFolder, ArrayList aryFiles);

	[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
	public struct WIN32_FIND_DATA
	{
		public FileAttributes dwFileAttributes;
		public FILETIME ftCreationTime;
		public FILETIME ftLastAccessTime;
		public FILETIME ftLastWriteTime;
		public uint nFileSizeHigh;
		public uint nFileSizeLow;
		[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
		public string cFileName;
		[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 14)]
		public string cAlternateFileName;
	}

	/// <summary>
	/// Walks a folder tree and hands each folder's files to a callback.
	/// </summary>
	public class DirectorySearcher
	{
		public static void Search(string strFolder, delegateMethodWithParameter callback)
		{
			DirectoryInfo di = new DirectoryInfo(strFolder);
			ArrayList aryFiles = new ArrayList();
			foreach (FileInfo fi in di.GetFiles())
			{
				WIN32_FIND_DATA data = new WIN32_FIND_DATA();
				data.dwFileAttributes = fi.Attributes;
				data.ftCreationTime = ToFileTime(fi.CreationTime);
				data.ftLastAccessTime = ToFileTime(fi.LastAccessTime);
				data.ftLastWriteTime = ToFileTime(fi.LastWriteTime);
				data.nFileSizeHigh = (uint)(fi.Length >> 32);
				data.nFileSizeLow = (uint)fi.Length;
				data.cFileName = fi.Name;
				aryFiles.Add(data);
			}
			callback(di.FullName.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar, aryFiles);

			foreach (DirectoryInfo sub in di.GetDirectories())
			{
				// A link to a folder can lead back up the tree, so links are not followed; a
				// folder that can't be read is left out, and the search goes on.
				if ((sub.Attributes & FileAttributes.ReparsePoint) != 0)
					continue;
				try { Search(sub.FullName, callback); }
				catch (UnauthorizedAccessException) { }
			}
		}

		private static FILETIME ToFileTime(DateTime dt)
		{
			long ft = dt.ToFileTime();
			FILETIME result;
			result.dwHighDateTime = (int)(ft >> 32);
			result.dwLowDateTime = (int)ft;
			return result;
		}
	}
}
