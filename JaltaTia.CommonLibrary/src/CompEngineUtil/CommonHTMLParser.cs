using System.Collections.Specialized;

namespace JaltaTia.CommonLibrary.CompEngineUtil
{
	/// <summary>
	/// Base of the parsers that read the HTML Office saves a document as, to find the picture file
	/// behind each shape. The page is held with its line breaks and spaces removed, so patterns
	/// are written without spaces, e.g. "&lt;v:shapeid=\"". An object's ID is its id attribute,
	/// e.g. "_x0000_s1026" ("s" for a shape, "i" for an inline shape), or, when alt text ID
	/// extraction is on, the "????s1026!!!!" marker that the engines put in the alt text.
	/// </summary>
	public class CommonHTMLParser
	{
		protected string strHTMLContent;
		protected string strHTMLFolder;
		protected bool blUseAltTextIdExtraction = false;
		protected StringCollection aryValidOLEFormats;

		public CommonHTMLParser(string strPage, string strHTMLF) : this(strPage, strHTMLF, new StringCollection())
		{
		}

		public CommonHTMLParser(string strPage, string strHTMLF, StringCollection aryValidOLEFormats)
		{
			strHTMLContent = strPage.Replace("\r\n", "").Replace("\n", "").Replace(" ", "");
			strHTMLFolder = strHTMLF;
			this.aryValidOLEFormats = aryValidOLEFormats;
		}

		/// <summary>
		/// The page without line breaks and spaces.
		/// </summary>
		protected string strHTMLPage
		{
			get { return strHTMLContent; }
		}

		/// <summary>
		/// The value of identifier="value" in the haystack, e.g. "image001.png" for "src"; the
		/// delimiter is the quote around the value. Empty when the identifier is not there.
		/// </summary>
		public static string GetValueFromIdentifier(string strHaystack, string strIdentifier)
		{
			return GetValueFromIdentifier(strHaystack, strIdentifier, "\"");
		}

		public static string GetValueFromIdentifier(string strHaystack, string strIdentifier, string strDelimiter)
		{
			string strStart = strIdentifier + "=" + strDelimiter;
			int intStart = strHaystack.IndexOf(strStart);
			if (intStart == -1)
				return "";
			intStart += strStart.Length;
			int intEnd = strHaystack.IndexOf(strDelimiter, intStart);
			if (intEnd == -1)
				return "";
			return strHaystack.Substring(intStart, intEnd - intStart);
		}

		/// <summary>
		/// The object element that starts at intIndex, up to and including the end pattern; empty
		/// when the end pattern does not follow.
		/// </summary>
		protected string GetObjectTagFromMatch(int intIndex, string strPatternEnd)
		{
			int intEnd = strHTMLPage.IndexOf(strPatternEnd, intIndex);
			if (intEnd == -1)
				return "";
			return strHTMLPage.Substring(intIndex, intEnd + strPatternEnd.Length - intIndex);
		}

		/// <summary>
		/// The v:shape element that holds the page position intIndex; empty when there is none.
		/// </summary>
		protected string GetShapeTagFromInternalMatch(int intIndex)
		{
			int intStart = strHTMLPage.LastIndexOf("<v:shape", intIndex < 0 ? 0 : intIndex);
			int intEnd = strHTMLPage.IndexOf("</v:shape>", intIndex < 0 ? 0 : intIndex);
			if (intStart == -1 || intEnd == -1)
				return "";
			return strHTMLPage.Substring(intStart, intEnd + "</v:shape>".Length - intStart);
		}

		/// <summary>
		/// The object's whole ID, e.g. "_x0000_s1026", or "s1026" from an alt text marker.
		/// </summary>
		protected string GetFullObjectIDFromTag(string strTag)
		{
			if (blUseAltTextIdExtraction)
			{
				int intStart = strTag.IndexOf("????");
				int intEnd = intStart == -1 ? -1 : strTag.IndexOf("!!!!", intStart);
				if (intEnd != -1)
					return strTag.Substring(intStart + 4, intEnd - intStart - 4);
			}
			return GetValueFromIdentifier(strTag, "id");
		}

		/// <summary>
		/// The number of the object's ID, e.g. "1026" for "_x0000_s1026"; empty when it has none.
		/// </summary>
		protected string GetObjectIDFromTag(string strTag)
		{
			string strID = GetFullObjectIDFromTag(strTag);
			int intStart = strID.Length;
			while (intStart > 0 && char.IsDigit(strID[intStart - 1]))
				intStart--;
			return strID.Substring(intStart);
		}

		/// <summary>
		/// The ID that PowerPoint 2007 writes for the named shape tag, as the value attribute that
		/// follows the tag's name, e.g. name="jaltatia_id_standard"value="1026".
		/// </summary>
		protected string GetObjectIDFromTag2007(string strTag, string strTagName)
		{
			int intName = strTag.IndexOf(strTagName);
			if (intName == -1)
				return "";
			return GetValueFromIdentifier(strTag.Substring(intName), "value");
		}

		protected bool HasSrcInShapeTag(string strTag)
		{
			return strTag.IndexOf("src=\"") != -1;
		}

		/// <summary>
		/// Pictures used as list bullets are marked o:bullet="t".
		/// </summary>
		protected bool IsBulletPointShape(string strTag)
		{
			return strTag.IndexOf("o:bullet=\"t\"") != -1;
		}

		/// <summary>
		/// A plain picture is allowed; an OLE object only when its ProgID is one of the valid
		/// formats.
		/// </summary>
		protected bool IsAllowedObject(string strTag)
		{
			string strProgID = GetValueFromIdentifier(strTag, "ProgID");
			if (strProgID == "")
				return true;
			foreach (string strFormat in aryValidOLEFormats)
				if (strProgID.ToLower().IndexOf(strFormat) != -1)
					return true;
			return false;
		}

		/// <summary>
		/// True when the tag lies inside a text box of the page.
		/// </summary>
		protected bool IsInlineInsideTextFrame(string strTag)
		{
			int intIndex = strHTMLPage.IndexOf(strTag);
			if (intIndex == -1)
				return false;
			string strBefore = strHTMLPage.Substring(0, intIndex);
			return strBefore.LastIndexOf("<v:textbox") > strBefore.LastIndexOf("</v:textbox>");
		}
	}
}
