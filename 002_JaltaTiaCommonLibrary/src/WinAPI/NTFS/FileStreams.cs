using System;
using System.Collections.Generic;
using System.IO;

namespace JaltaTia.CommonLibrary.WinAPI.NTFS
{
	/// <summary>
	/// The named streams kept beside a file. Linux file systems have no alternate data streams, so
	/// each stream "S" of "dir/name" is the hidden side file "dir/.name:S".
	/// </summary>
	public class FileStreams
	{
		private string strFilePath;
		private List<string> aryNames = new List<string>();

		public FileStreams(string strFilePath)
		{
			this.strFilePath = Path.GetFullPath(strFilePath);
			string strPrefix = "." + Path.GetFileName(this.strFilePath) + ":";
			foreach (string strSide in Directory.GetFiles(Path.GetDirectoryName(this.strFilePath), strPrefix + "*"))
				aryNames.Add(Path.GetFileName(strSide).Substring(strPrefix.Length));
		}

		public int Count
		{
			get { return aryNames.Count; }
		}

		public StreamInfo this[int index]
		{
			get { return new StreamInfo(strFilePath, aryNames[index]); }
		}

		public StreamInfo this[string strName]
		{
			get { return new StreamInfo(strFilePath, strName); }
		}

		/// <summary>
		/// Names a stream of the file and returns its index; the stream is created when opened.
		/// </summary>
		public int Add(string strName)
		{
			if (!aryNames.Contains(strName))
				aryNames.Add(strName);
			return aryNames.IndexOf(strName);
		}
	}

	public class StreamInfo
	{
		private string strSidePath;

		internal StreamInfo(string strFilePath, string strName)
		{
			strSidePath = Path.Combine(Path.GetDirectoryName(strFilePath), "." + Path.GetFileName(strFilePath) + ":" + strName);
		}

		public FileStream Open(FileMode mode, FileAccess access)
		{
			return new FileStream(strSidePath, mode, access);
		}

		public void Delete()
		{
			File.Delete(strSidePath);
		}
	}
}
