using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace JaltaTia.CommonLibrary
{
	public delegate void myIntDel(int myInt);
	public delegate void myVoidDel();
	public delegate void myBoolDel(bool blValue);
	public delegate void myBoolObjectDel(bool blValue, object state);
	public delegate void myExceptionDel(Exception exp);

	/// <summary>
	/// The kinds of file the compression libraries handle.
	/// </summary>
	public enum CompressionTypeEnum { Images, Word, PowerPoint, PST }

	/// <summary>
	/// Compression levels of the Office libraries, from least to most compression.
	/// </summary>
	public enum CompLevel { C_Normal, C_Medium, C_Optimum }

	/// <summary>
	/// Settings handed to the Word and PowerPoint compression engines.
	/// </summary>
	public class CompConfig
	{
		public int CompressionQuality;
		public CompLevel CompressionLevel;
		public bool IsTrialVersion;
		public string InputFolderPath;
		public string OutputFolderPath;
	}

	/// <summary>
	/// Compression statistics stored beside a file; raw-marshalled, so its size is fixed.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
	public struct FileCompStat
	{
		public bool Populated;
		[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
		public string CompressionLevel;
		private double dtCompressionTime;
		public float Reduction;
		public long InitialSize;
		public long CompressedSize;
		[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
		public string LibVersion;

		/// <summary>
		/// Kept as an OLE date, which is how DateTime is marshalled.
		/// </summary>
		public DateTime CompressionTime
		{
			get { return DateTime.FromOADate(dtCompressionTime); }
			set { dtCompressionTime = value.ToOADate(); }
		}
	}

	public struct FileTimeStampInfo
	{
		public DateTime dtCreation;
		public DateTime dtLastAccess;
		public DateTime dtLastWrite;
	}

	public struct MachineInfo
	{
		public string strCompName;
		public string strUser;
		public string strIPAddress;
	}

	public struct AssemInfo
	{
		public string strFullName;
		public string strName;
		public string strVersion;
		public string strLocation;
		public string strBuildDate;
	}

	public struct InputOutputPath
	{
		public string strInputPath;
		public string strOutputPath;
	}

	public enum OutputSettings { Overwrite, Folder, Subfolder, OriginalSubFolder, OriginalFolder }

	/// <summary>
	/// Size and position of a shape, in points.
	/// </summary>
	public struct ShapePosInfo
	{
		public float width;
		public float height;
		public float topPos;
		public float leftPos;
	}

	public struct SearchTypes
	{
		public bool blSearchJPG;
		public bool blSearchDOC;
		public bool blSearchPPT;
		public bool blSearchPST;
	}

	public enum IgnoreType { None, Created, Modified }

	public struct IgnoreFile
	{
		public IgnoreType IgnoreType;
		public int NumberDaysAgoTouched;
	}

	/// <summary>
	/// The user's registration details, kept in userconfig.xml.
	/// </summary>
	public class RegData
	{
		public bool blSent;
		public string strCompany = "";
		public string strName = "";
		public string strEmail = "";

		public Dictionary<string, string> GetDictionary()
		{
			Dictionary<string, string> dict = new Dictionary<string, string>();
			dict.Add("Company", strCompany);
			dict.Add("Name", strName);
			dict.Add("Email", strEmail);
			return dict;
		}
	}
}
