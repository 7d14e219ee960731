using System;
using System.Collections.Generic;
using System.IO;

namespace JaltaTia.CommonLibrary.WinAPI.NTFS
{
	/// <summary>
	/// The named streams kept beside a file. Linux file systems have no alternate data streams, so
	/// each stream "S" of "dir/name" is the side file "dir/.streams/name:S": a listing of the
	/// file's folder leaves it out, as it leaves out a stream.
	/// </summary>
	public class FileStreams
	{
		private string strFilePath;
		private List<string> aryNames = new List<string>();

		public FileStreams(string strFilePath)
		{
			this.strFilePath = Path.GetFullPath(strFilePath);
			string strPrefix = Path.GetFileName(this.strFilePath) + ":";
			string strFolder = Path.Combine(Path.GetDirectoryName(this.strFilePath), ".streams");
			if (Directory.Exists(strFolder))
				foreach (string strSide in Directory.GetFiles(strFolder, strPrefix + "*"))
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
			strSidePath = Path.Combine(Path.GetDirectoryName(strFilePath), ".streams", Path.GetFileName(strFilePath) + ":" + strName);
		}

		public FileStream Open(FileMode mode, FileAccess access)
		{
			Directory.CreateDirectory(Path.GetDirectoryName(strSidePath));
			return new FileStream(strSidePath, mode, access);
		}

		public void Delete()
		{
			File.Delete(strSidePath);
		}
	}
}
