// Stand-in for PowerPoint (Microsoft.Office.Interop.PowerPoint); PowerPoint can't run here, see README.md.
// Save as web page: the page, and its "<name>_files" folder with an outline, pres.xml, a page per slide
// and master holding the pictures as VML, and the picture files, in the form the HTML parsers read.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using Microsoft.Office.Core;

namespace Microsoft.Office.Interop.PowerPoint
{
	internal class HtmlWriter
	{
		readonly Presentation pres;
		string folder;

		internal HtmlWriter(Presentation pres) { this.pres = pres; }

		internal void Write(string fileName)
		{
			fileName = fileName.Replace('\\', '/');
			string name = Path.GetFileNameWithoutExtension(fileName);
			folder = Path.Combine(Path.GetDirectoryName(fileName), name + "_files");
			Directory.CreateDirectory(folder);

			StringBuilder outline = new StringBuilder(), index = new StringBuilder(), xml = new StringBuilder();
			xml.Append("<xml xmlns:o=\"urn:schemas-microsoft-com:office:office\" xmlns:p=\"urn:schemas-microsoft-com:office:powerpoint\">\r\n<p:presentation>\r\n");
			int n = 0;
			foreach (Design d in pres.Designs)
			{
				string file = "master" + (d.Index + 2).ToString("00") + ".xml";
				xml.Append("<p:master id=\"" + ++n + "\" name=\"" + Esc(d.Name) + "\" xmlhref=\"" + file + "\"/>\r\n");
				Page(file, d.SlideMaster.Sheet);
			}
			xml.Append("<p:master id=\"" + ++n + "\" name=\"" + Esc(pres.NotesMaster.Name) + "\" xmlhref=\"master01.htm\"/>\r\n");
			xml.Append("<p:master id=\"" + ++n + "\" name=\"" + Esc(pres.HandoutMaster.Name) + "\" xmlhref=\"master02.htm\"/>\r\n");
			Page("master01.htm", pres.NotesMaster.Sheet);
			Page("master02.htm", pres.HandoutMaster.Sheet);
			for (int i = 1; i <= pres.Slides.Count; i++)
			{
				string file = "slide" + i.ToString("0000") + ".htm";
				xml.Append("<p:slide id=\"" + pres.Slides.Item(i).IdElement.Attribute("id").Value + "\" href=\"" + file + "\"/>\r\n");
				outline.Append("<a id=PPTP" + i + " href=\"javascript:GoToSld('" + file + "')\">Slide " + i + "</a><br>\r\n");
				Page(file, pres.Slides.Item(i).Sheet);
			}
			xml.Append("</p:presentation>\r\n</xml>\r\n");
			File.WriteAllText(Path.Combine(folder, "pres.xml"), xml.ToString());
			File.WriteAllText(Path.Combine(folder, "Outline.htm"), Html("Outline", outline.ToString()));
			// The frame page holds only the first slide's frame, unlike PowerPoint's, which also
			// shows the outline beside it.
			if (pres.Slides.Count > 0)
				index.Append("<frameset rows=\"*\"><frame src=\"" + name + "_files/slide0001.htm\" name=PPTSld></frameset>\r\n");
			File.WriteAllText(fileName, Html(pres.Name, index.ToString()));
		}

		static string Esc(string s)
		{
			return (s ?? "").Replace("&", "&amp;").Replace("\"", "&quot;").Replace("<", "&lt;").Replace(">", "&gt;");
		}

		static string Html(string title, string body)
		{
			return "<html xmlns:v=\"urn:schemas-microsoft-com:vml\" xmlns:o=\"urn:schemas-microsoft-com:office:office\"\r\n" +
				"xmlns:p=\"urn:schemas-microsoft-com:office:powerpoint\">\r\n<head>\r\n<meta http-equiv=Content-Type content=\"text/html; charset=windows-1252\">\r\n" +
				"<title>" + Esc(title) + "</title>\r\n</head>\r\n<body>\r\n" + body + "</body>\r\n</html>\r\n";
		}

		string page;
		int images;

		/// <summary>Writes one sheet's page; its pictures go beside it as "page_imageNNN.ext".</summary>
		void Page(string file, Sheet sheet)
		{
			page = Path.GetFileNameWithoutExtension(file);
			images = 0;
			StringBuilder body = new StringBuilder();
			XElement bgFill = sheet.Root == null ? null : sheet.Root.Elements(Package.P + "cSld").Elements(Package.P + "bg").Elements(Package.P + "bgPr").Elements(Package.A + "blipFill").FirstOrDefault();
			string bg = Image(sheet, bgFill);
			if (bg != null)
				body.Append("<v:background id=\"_x0000_s1025\" o:bwmode=\"white\" o:targetscreensize=\"800,600\">\r\n <v:fill src=\"" + bg + "\" o:title=\"\" type=\"frame\"/>\r\n</v:background>\r\n");
			// Shapes that are neither pictures, picture-filled shapes nor groups give no VML, and
			// no text is written. PowerPoint's web page includes them.
			foreach (Shape s in sheet.Shapes) Vml(sheet, s, body);
			File.WriteAllText(Path.Combine(folder, file), Html(page, body.ToString()));
		}

		/// <summary>Writes the picture a blip fill shows; returns its file name, or null when it has none here.</summary>
		string Image(Sheet sheet, XElement blipFill)
		{
			XElement blip = blipFill == null ? null : blipFill.Element(Package.A + "blip");
			string rId = blip == null ? null : (string)blip.Attribute(Package.R + "embed");
			string part = rId == null ? null : sheet.Pkg.Target(sheet.Part, rId);
			if (part == null || !sheet.Pkg.Has(part)) return null;
			string name = page + "_image" + (++images).ToString("000") + Path.GetExtension(part).ToLowerInvariant();
			File.WriteAllBytes(Path.Combine(folder, name), sheet.Pkg.Bytes(part));
			return name;
		}

		static string Pt(double emu) { return (emu / 12700.0).ToString("0.##", CultureInfo.InvariantCulture) + "pt"; }

		/// <summary>Pictures, picture-filled shapes and groups, as VML; a shape's tags go inside its element.</summary>
		void Vml(Sheet sheet, Shape s, StringBuilder body)
		{
			double[] b = s.Box();
			string head = " id=\"_x0000_s" + (1024 + s.Id) + "\" style='position:absolute;left:" + Pt(b[0]) + ";top:" + Pt(b[1]) +
				";width:" + Pt(b[2]) + ";height:" + Pt(b[3]) + "' alt=\"" + Esc(s.AlternativeText) + "\"";
			string tags = "";
			foreach (string t in new[] { "jaltatia_id_standard", "jaltatia_id_group" })
				if (s.Tags.Item(t) != "") tags += " <p:tags><p:tag name=\"" + t.ToUpperInvariant() + "\" value=\"" + Esc(s.Tags.Item(t)) + "\"/></p:tags>\r\n";
			if (s.E.Name == Package.P + "grpSp")
			{
				body.Append("<v:group" + head + " coordsize=\"21600,21600\">\r\n" + tags);
				foreach (Shape c in s.GroupItems) Vml(sheet, c, body);
				body.Append("</v:group>\r\n");
			}
			else if (s.E.Name == Package.P + "pic")
			{
				string img = Image(sheet, s.E.Element(Package.P + "blipFill"));
				if (img != null)
					body.Append("<v:shape" + head + " type=\"#_x0000_t75\">\r\n <v:imagedata src=\"" + img + "\" o:title=\"" + Esc(s.Name) + "\"/>\r\n" + tags + "</v:shape>\r\n");
			}
			else if (s.E.Name == Package.P + "sp")
			{
				string img = Image(sheet, s.SpPr(false).Element(Package.A + "blipFill"));
				if (img != null)
					body.Append("<v:rect" + head + ">\r\n <v:fill src=\"" + img + "\" o:title=\"\" type=\"frame\"/>\r\n" + tags + "</v:rect>\r\n");
			}
		}
	}
}
