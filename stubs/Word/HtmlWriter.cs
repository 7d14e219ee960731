// Stand-in for the Word object model (Microsoft.Office.Interop.Word): Save As Web Page. Writes the
// page and its "<name>_files" folder with each picture as a VML shape whose v:imagedata src names
// the picture file in that folder, and header.htm there for the headers and footers. Word can't
// run here; see README.md.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Xml.Linq;

namespace Microsoft.Office.Interop.Word
{
	internal static class HtmlWriter
	{
		internal static void Write(Document doc, string path)
		{
			string dir = Path.GetDirectoryName(path);
			string name = Path.GetFileNameWithoutExtension(path);
			string folder = Path.Combine(dir, name + "_files");
			if (Directory.Exists(folder)) Directory.Delete(folder, true);
			Directory.CreateDirectory(folder);
			int image = 0, inline = 1024;

			StringBuilder page = new StringBuilder();
			page.Append("<html xmlns:v=\"urn:schemas-microsoft-com:vml\"\r\nxmlns:o=\"urn:schemas-microsoft-com:office:office\"\r\nxmlns:w=\"urn:schemas-microsoft-com:office:word\"\r\nxmlns=\"http://www.w3.org/TR/REC-html40\">\r\n\r\n");
			page.Append("<head>\r\n<meta http-equiv=Content-Type content=\"text/html; charset=utf-8\">\r\n<meta name=ProgId content=Word.Document>\r\n<meta name=Generator content=\"Word stand-in 12\">\r\n");
			page.Append("<link rel=File-List href=\"" + name + "_files/filelist.xml\">\r\n");
			if (doc.HeaderFooters.Count > 0) page.Append("<link rel=Edit-Time-Data href=\"" + name + "_files/header.htm\">\r\n");
			// Word's web page also carries a style block for the document's styles and keeps run
			// formatting, while this stub writes every paragraph as plain MsoNormal text.
			page.Append("</head>\r\n\r\n<body lang=EN-US>\r\n\r\n<div class=Section1>\r\n\r\n");
			Story(doc.Main, page, folder, ref image, ref inline);
			page.Append("</div>\r\n\r\n</body>\r\n\r\n</html>\r\n");
			File.WriteAllText(path, page.ToString(), new UTF8Encoding(false));

			if (doc.HeaderFooters.Count > 0)
			{
				StringBuilder hf = new StringBuilder();
				hf.Append("<html xmlns:v=\"urn:schemas-microsoft-com:vml\"\r\nxmlns:o=\"urn:schemas-microsoft-com:office:office\"\r\nxmlns:w=\"urn:schemas-microsoft-com:office:word\">\r\n\r\n<head>\r\n<meta http-equiv=Content-Type content=\"text/html; charset=utf-8\">\r\n</head>\r\n\r\n<body lang=EN-US>\r\n\r\n");
				foreach (Story s in doc.HeaderFooters.OrderBy(s => s.IsHeader ? 0 : 1).ThenBy(s => s.Index == WdHeaderFooterIndex.wdHeaderFooterFirstPage ? 0 : s.Index == WdHeaderFooterIndex.wdHeaderFooterPrimary ? 1 : 2))
				{
					string id = (s.Index == WdHeaderFooterIndex.wdHeaderFooterFirstPage ? "f" : s.Index == WdHeaderFooterIndex.wdHeaderFooterEvenPages ? "e" : "") + (s.IsHeader ? "h1" : "f1");
					hf.Append("<div style='mso-element:" + (s.IsHeader ? "header" : "footer") + "' id=" + id + ">\r\n\r\n");
					Story(s, hf, folder, ref image, ref inline);
					hf.Append("</div>\r\n\r\n");
				}
				hf.Append("</body>\r\n\r\n</html>\r\n");
				File.WriteAllText(Path.Combine(folder, "header.htm"), hf.ToString(), new UTF8Encoding(false));
			}
			File.WriteAllText(Path.Combine(folder, "filelist.xml"), "<xml xmlns:o=\"urn:schemas-microsoft-com:office:office\">\r\n <o:MainFile HRef=\"../" + name + ".html\"/>\r\n"
				+ string.Concat(Directory.GetFiles(folder).Select(f => " <o:File HRef=\"" + Path.GetFileName(f) + "\"/>\r\n")) + "</xml>\r\n", new UTF8Encoding(false));
		}

		static void Story(Story story, StringBuilder sb, string folder, ref int image, ref int inline)
		{
			XElement para = null;
			foreach (Story.Item it in story.Walk())
			{
				if (para != it.Para) { sb.Append("<p class=MsoNormal>"); para = it.Para; }
				if (it.El == it.Para) { sb.Append("</p>\r\n\r\n"); para = null; continue; }
				if (!it.IsDrawing) { sb.Append(it.El.Name.LocalName == "t" ? WebUtility.HtmlEncode(it.El.Value) : it.El.Name.LocalName == "tab" ? "&nbsp; " : "<br>"); continue; }
				Pic p = story.Doc.PicFor(story, it.El);
				if (p.Inline) inline++;
				string id = p.Inline ? "_x0000_i" + inline : "_x0000_s" + p.Id;
				string alt = p.Descr == "" ? "" : " alt=\"" + WebUtility.HtmlEncode(p.Descr) + "\"";
				string style = p.Inline ? "width:" + Ns.F(p.W) + "pt;height:" + Ns.F(p.H) + "pt"
					: "position:absolute;margin-left:" + Ns.F(p.Left) + "pt;margin-top:" + Ns.F(p.Top) + "pt;width:" + Ns.F(p.W) + "pt;height:" + Ns.F(p.H) + "pt;z-index:" + (p.Behind ? "-" : "") + p.Z;
				if (!p.IsPicture)
				{
					sb.Append("<!--[if gte vml 1]><v:rect id=\"" + id + "\"" + alt + " style='" + style + "'>\r\n</v:rect><![endif]-->");
					continue;
				}
				image++;
				string file = "image" + image.ToString("000") + "." + p.Ext;
				File.WriteAllBytes(Path.Combine(folder, file), p.Image);
				string wrap = p.Inline ? "" : "\r\n <w:wrap type=\"" + (p.Wrap == WdWrapType.wdWrapSquare ? "square" : p.Wrap == WdWrapType.wdWrapTight ? "tight" : p.Wrap == WdWrapType.wdWrapThrough ? "through" : p.Wrap == WdWrapType.wdWrapTopBottom ? "topAndBottom" : "none") + "\"/>";
				string crop = (p.CropT != 0 ? " croptop=\"" + Ns.F(p.CropT) + "pt\"" : "") + (p.CropB != 0 ? " cropbottom=\"" + Ns.F(p.CropB) + "pt\"" : "")
					+ (p.CropL != 0 ? " cropleft=\"" + Ns.F(p.CropL) + "pt\"" : "") + (p.CropR != 0 ? " cropright=\"" + Ns.F(p.CropR) + "pt\"" : "");
				// Word follows each VML picture with an img fallback in a not-VML conditional
				// block; this stub writes only the VML shape, so a browser without VML shows no
				// picture.
				sb.Append("<!--[if gte vml 1]><v:shape id=\"" + id + "\" type=\"#_x0000_t75\"" + alt + " style='" + style + "'>\r\n <v:imagedata src=\"" + file + "\"" + crop + " o:title=\"\"/>" + wrap + "\r\n</v:shape><![endif]-->");
			}
			if (para != null) sb.Append("</p>\r\n\r\n");
		}
	}
}
