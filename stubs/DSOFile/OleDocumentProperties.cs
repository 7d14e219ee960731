// Stand-in for the DSOFile COM library: only the members the project calls. The summary
// properties of a file are kept in the side file "dir/.streams/name:SummaryInformation" (as
// 002's FileStreams keeps a file's streams), which a listing of the file's folder leaves out.
using System.IO;
using System.Text;

namespace DSOFile
{
	public class SummaryProperties
	{
		public string Comments { get; set; }
	}

	public class OleDocumentPropertiesClass
	{
		private string strPropertiesPath;
		private bool blReadOnly;

		public SummaryProperties SummaryProperties { get; private set; }

		public void Open(string sfilename, bool ReadOnly, int Options)
		{
			string strFull = Path.GetFullPath(sfilename);
			if (!File.Exists(strFull))
				throw new FileNotFoundException("File not found", sfilename);
			strPropertiesPath = Path.Combine(Path.GetDirectoryName(strFull), ".streams", Path.GetFileName(strFull) + ":SummaryInformation");
			blReadOnly = ReadOnly;
			SummaryProperties = new SummaryProperties();
			if (File.Exists(strPropertiesPath))
				SummaryProperties.Comments = File.ReadAllText(strPropertiesPath, Encoding.UTF8);
		}

		public void Save()
		{
			if (blReadOnly)
				throw new IOException("Document was opened read-only");
			Directory.CreateDirectory(Path.GetDirectoryName(strPropertiesPath));
			File.WriteAllText(strPropertiesPath, SummaryProperties.Comments ?? "", Encoding.UTF8);
		}

		public void Close(bool SaveBeforeClose)
		{
			if (SaveBeforeClose)
				Save();
			SummaryProperties = null;
		}
	}
}
