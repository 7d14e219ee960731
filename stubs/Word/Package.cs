// Stand-in for the Word object model (Microsoft.Office.Interop.Word): the .docx reading and
// writing behind the in-memory documents (Office Open XML zip, word/document.xml, header and
// footer parts, media, custom properties). Word can't run here; see README.md.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Xml.Linq;
using Microsoft.Office.Core;

namespace Microsoft.Office.Interop.Word
{
	internal static class Ns
	{
		internal static readonly XNamespace W = "http://schemas.openxmlformats.org/wordprocessingml/2006/main";
		internal static readonly XNamespace WP = "http://schemas.openxmlformats.org/drawingml/2006/wordprocessingDrawing";
		internal static readonly XNamespace A = "http://schemas.openxmlformats.org/drawingml/2006/main";
		internal static readonly XNamespace PIC = "http://schemas.openxmlformats.org/drawingml/2006/picture";
		internal static readonly XNamespace R = "http://schemas.openxmlformats.org/officeDocument/2006/relationships";
		internal static readonly XNamespace PR = "http://schemas.openxmlformats.org/package/2006/relationships";
		internal static readonly XNamespace CT = "http://schemas.openxmlformats.org/package/2006/content-types";
		internal static readonly XNamespace CP = "http://schemas.openxmlformats.org/officeDocument/2006/custom-properties";
		internal static readonly XNamespace VT = "http://schemas.openxmlformats.org/officeDocument/2006/docPropsVTypes";
		internal const string ImageRel = "http://schemas.openxmlformats.org/officeDocument/2006/relationships/image";
		internal const string HyperlinkRel = "http://schemas.openxmlformats.org/officeDocument/2006/relationships/hyperlink";
		internal const string CustomRel = "http://schemas.openxmlformats.org/officeDocument/2006/relationships/custom-properties";
		internal const string PicUri = "http://schemas.openxmlformats.org/drawingml/2006/picture";
		internal const float Emu = 12700f;
		/// <summary>Word takes either separator in a file name.</summary>
		internal static string Path(string p) { return System.IO.Path.GetFullPath(p.Replace('\\', System.IO.Path.DirectorySeparatorChar)); }
		internal static string F(float v) { return v.ToString("0.##", CultureInfo.InvariantCulture); }
		internal static long E(float pt) { return (long)Math.Round(pt * Emu); }
		internal static float P(string emu) { long v; return long.TryParse(emu, out v) ? v / Emu : 0f; }
	}

	/// <summary>One story of a document: the body, or a header or footer part.</summary>
	internal class Story
	{
		internal Document Doc;
		internal string PartName;
		internal XDocument Xml;
		internal XElement Root;
		internal WdHeaderFooterIndex Index;
		internal bool IsHeader;
		internal bool IsMain { get { return Root.Name == Ns.W + "body"; } }

		internal class Item { internal XElement El; internal XElement Para; internal int Start; internal int Length; internal bool IsDrawing; internal bool IsAnchor; }

		/// <summary>Character positions as Word counts them: text, tabs and breaks, one for each
		/// inline picture and one for each paragraph end. Anchored shapes take no position.</summary>
		internal List<Item> Walk()
		{
			List<Item> items = new List<Item>();
			int pos = 0;
			WalkBlock(Root, items, ref pos);
			return items;
		}

		void WalkBlock(XElement c, List<Item> items, ref int pos)
		{
			foreach (XElement n in c.Elements())
			{
				if (n.Name == Ns.W + "p")
				{
					WalkPara(n, n, items, ref pos);
					items.Add(new Item { El = n, Para = n, Start = pos, Length = 1 });
					pos++;
				}
				else if (n.Name != Ns.W + "sectPr")
				{
					// Tables are walked through their cells with no position for the end-of-row
					// mark, which Word counts as a character.
					WalkBlock(n, items, ref pos);
				}
			}
		}

		void WalkPara(XElement e, XElement para, List<Item> items, ref int pos)
		{
			foreach (XElement n in e.Elements())
			{
				string ln = n.Name.LocalName;
				// Legacy VML pictures, OLE objects and alternate content are passed over below, so
				// they take no character position and give no shape, whereas Word counts each
				// inline one as a character and lists it among InlineShapes.
				if (n.Name == Ns.W + "t")
				{
					items.Add(new Item { El = n, Para = para, Start = pos, Length = n.Value.Length });
					pos += n.Value.Length;
				}
				else if (n.Name == Ns.W + "tab" || n.Name == Ns.W + "br" || n.Name == Ns.W + "cr" || n.Name == Ns.W + "sym")
				{
					items.Add(new Item { El = n, Para = para, Start = pos, Length = 1 });
					pos++;
				}
				else if (n.Name == Ns.W + "drawing")
				{
					bool anchor = n.Element(Ns.WP + "anchor") != null;
					items.Add(new Item { El = n, Para = para, Start = pos, Length = anchor ? 0 : 1, IsDrawing = true, IsAnchor = anchor });
					if (!anchor) pos++;
				}
				else if (ln == "AlternateContent" || n.Name == Ns.W + "pict" || n.Name == Ns.W + "object" || ln == "rPr" || ln == "pPr" || ln == "delText" || ln == "instrText")
				{
				}
				else
				{
					WalkPara(n, para, items, ref pos);
				}
			}
		}

		internal int Length { get { List<Item> items = Walk(); return items.Count == 0 ? 0 : items[items.Count - 1].Start + items[items.Count - 1].Length; } }

		internal List<Pic> InlinePics(int start, int end)
		{
			return Walk().Where(i => i.IsDrawing && !i.IsAnchor && i.Start >= start && i.Start < end).Select(i => Doc.PicFor(this, i.El)).ToList();
		}

		internal List<Pic> AnchorPics(int start, int end)
		{
			return Walk().Where(i => i.IsDrawing && i.IsAnchor && i.Start >= start && i.Start <= end).Select(i => Doc.PicFor(this, i.El)).Where(p => !p.Deleted).ToList();
		}

		/// <summary>Puts a new run holding the drawing at a character position: before the run
		/// at that position, or at the end of the paragraph whose end mark is there.</summary>
		internal XElement InsertRun(int pos, XElement drawing, bool anchor)
		{
			XElement run = new XElement(Ns.W + "r", drawing);
			List<Item> items = Walk();
			Item at = items.FirstOrDefault(i => i.Start >= pos && (i.Length > 0 || i.IsAnchor)) ?? items.LastOrDefault();
			if (at == null)
			{
				XElement p = new XElement(Ns.W + "p", run);
				XElement sect = Root.Element(Ns.W + "sectPr");
				if (sect != null) sect.AddBeforeSelf(p); else Root.Add(p);
				return run;
			}
			if (anchor)
			{
				XElement ppr = at.Para.Element(Ns.W + "pPr");
				if (ppr != null) ppr.AddAfterSelf(run); else at.Para.AddFirst(run);
			}
			else if (at.El == at.Para)
			{
				at.Para.Add(run);
			}
			else
			{
				XElement r = at.El.Ancestors(Ns.W + "r").FirstOrDefault();
				if (r != null) r.AddBeforeSelf(run); else at.El.AddBeforeSelf(run);
			}
			return run;
		}
	}

	/// <summary>The package of a .docx: every part kept as bytes, the stories parsed.</summary>
	internal class Package
	{
		internal Dictionary<string, byte[]> Parts = new Dictionary<string, byte[]>();
		internal string MainPart = "word/document.xml";

		internal static string RelsOf(string part)
		{
			int i = part.LastIndexOf('/');
			return (i < 0 ? "" : part.Substring(0, i + 1)) + "_rels/" + part.Substring(i + 1) + ".rels";
		}

		internal static string Resolve(string part, string target)
		{
			if (target.StartsWith("/")) return target.Substring(1);
			int i = part.LastIndexOf('/');
			List<string> segs = (i < 0 ? "" : part.Substring(0, i)).Split('/').Where(s => s != "").ToList();
			foreach (string s in target.Split('/'))
			{
				if (s == "..") { if (segs.Count > 0) segs.RemoveAt(segs.Count - 1); }
				else if (s != ".") segs.Add(s);
			}
			return string.Join("/", segs);
		}

		internal static Package Load(string path)
		{
			Package pkg = new Package();
			// Only an Office Open XML package is read; Word's Documents.Open also opens .doc, RTF,
			// plain text and HTML files, which here fail with InvalidDataException.
			using (ZipArchive zip = ZipFile.OpenRead(path))
			{
				foreach (ZipArchiveEntry e in zip.Entries)
				{
					if (e.FullName.EndsWith("/")) continue;
					using (Stream s = e.Open())
					using (MemoryStream ms = new MemoryStream())
					{
						s.CopyTo(ms);
						pkg.Parts[e.FullName] = ms.ToArray();
					}
				}
			}
			XDocument rels = pkg.Xml("_rels/.rels");
			XElement main = rels == null ? null : rels.Root.Elements(Ns.PR + "Relationship").FirstOrDefault(x => ((string)x.Attribute("Type")).EndsWith("/officeDocument"));
			if (main == null || !pkg.Parts.ContainsKey(Resolve("", (string)main.Attribute("Target"))))
				throw new InvalidDataException("The file is not a Word document.");
			pkg.MainPart = Resolve("", (string)main.Attribute("Target"));
			return pkg;
		}

		internal XDocument Xml(string part)
		{
			byte[] b;
			if (!Parts.TryGetValue(part, out b)) return null;
			using (MemoryStream ms = new MemoryStream(b)) return XDocument.Load(ms);
		}

		internal void Put(string part, XDocument x)
		{
			using (MemoryStream ms = new MemoryStream())
			{
				using (System.Xml.XmlWriter w = System.Xml.XmlWriter.Create(ms, new System.Xml.XmlWriterSettings { Encoding = new System.Text.UTF8Encoding(false) })) x.Save(w);
				Parts[part] = ms.ToArray();
			}
		}

		internal XDocument Rels(string part)
		{
			return Xml(RelsOf(part)) ?? new XDocument(new XElement(Ns.PR + "Relationships"));
		}

		internal string AddRel(XDocument rels, string type, string target, bool external)
		{
			int n = 1;
			while (rels.Root.Elements().Any(x => (string)x.Attribute("Id") == "rId" + n)) n++;
			XElement rel = new XElement(Ns.PR + "Relationship", new XAttribute("Id", "rId" + n), new XAttribute("Type", type), new XAttribute("Target", target));
			if (external) rel.Add(new XAttribute("TargetMode", "External"));
			rels.Root.Add(rel);
			return "rId" + n;
		}

		internal void Save(string path)
		{
			if (File.Exists(path)) File.Delete(path);
			using (FileStream fs = new FileStream(path, FileMode.CreateNew))
			using (ZipArchive zip = new ZipArchive(fs, ZipArchiveMode.Create))
			{
				foreach (string name in Parts.Keys.OrderBy(k => k == "[Content_Types].xml" ? 0 : 1))
				{
					ZipArchiveEntry e = zip.CreateEntry(name, CompressionLevel.Optimal);
					using (Stream s = e.Open()) s.Write(Parts[name], 0, Parts[name].Length);
				}
			}
		}

		internal static readonly string BlankDocument =
			"<?xml version=\"1.0\" encoding=\"UTF-8\" standalone=\"yes\"?><Types xmlns=\"http://schemas.openxmlformats.org/package/2006/content-types\"><Default Extension=\"rels\" ContentType=\"application/vnd.openxmlformats-package.relationships+xml\"/><Default Extension=\"xml\" ContentType=\"application/xml\"/><Override PartName=\"/word/document.xml\" ContentType=\"application/vnd.openxmlformats-officedocument.wordprocessingml.document.main+xml\"/></Types>";

		internal static Package Blank()
		{
			Package pkg = new Package();
			pkg.Put("[Content_Types].xml", XDocument.Parse(BlankDocument));
			pkg.Put("_rels/.rels", new XDocument(new XElement(Ns.PR + "Relationships",
				new XElement(Ns.PR + "Relationship", new XAttribute("Id", "rId1"),
					new XAttribute("Type", "http://schemas.openxmlformats.org/officeDocument/2006/relationships/officeDocument"),
					new XAttribute("Target", "word/document.xml")))));
			pkg.Put("word/document.xml", new XDocument(new XElement(Ns.W + "document",
				new XAttribute(XNamespace.Xmlns + "w", Ns.W.NamespaceName), new XAttribute(XNamespace.Xmlns + "r", Ns.R.NamespaceName),
				new XAttribute(XNamespace.Xmlns + "wp", Ns.WP.NamespaceName), new XAttribute(XNamespace.Xmlns + "a", Ns.A.NamespaceName),
				new XAttribute(XNamespace.Xmlns + "pic", Ns.PIC.NamespaceName),
				new XElement(Ns.W + "body", new XElement(Ns.W + "p")))));
			return pkg;
		}

		internal void EnsureContentType(string ext, string type)
		{
			XDocument ct = Xml("[Content_Types].xml");
			if (!ct.Root.Elements(Ns.CT + "Default").Any(x => string.Equals((string)x.Attribute("Extension"), ext, StringComparison.OrdinalIgnoreCase)))
			{
				ct.Root.AddFirst(new XElement(Ns.CT + "Default", new XAttribute("Extension", ext), new XAttribute("ContentType", type)));
				Put("[Content_Types].xml", ct);
			}
		}

		internal void EnsureOverride(string part, string type)
		{
			XDocument ct = Xml("[Content_Types].xml");
			if (!ct.Root.Elements(Ns.CT + "Override").Any(x => (string)x.Attribute("PartName") == "/" + part))
			{
				ct.Root.Add(new XElement(Ns.CT + "Override", new XAttribute("PartName", "/" + part), new XAttribute("ContentType", type)));
				Put("[Content_Types].xml", ct);
			}
		}
	}

	/// <summary>The data of one drawing (picture or other shape) in a story, as Word keeps it.</summary>
	internal class Pic
	{
		internal Document Doc;
		internal Story Story;
		internal XElement Drawing;
		internal bool Inline;
		internal bool IsPicture;
		internal bool Deleted;
		internal object Wrapper;
		internal byte[] Image;
		internal string Ext = "png";
		internal float NativeW, NativeH;
		internal int Id;
		internal string Name = "";
		internal string Descr = "";
		internal float W, H, Left, Top, Rotation;
		internal float CropL, CropT, CropR, CropB;
		internal MsoTriState Lock = MsoTriState.msoTrue;
		internal MsoTriState Visible = MsoTriState.msoTrue;
		internal WdWrapType Wrap = WdWrapType.wdWrapNone;
		internal bool Behind;
		internal WdWrapSideType Side = WdWrapSideType.wdWrapBoth;
		internal float DistT, DistB, DistL, DistR;
		internal long Z = 1;
		internal WdRelativeHorizontalPosition RelH = WdRelativeHorizontalPosition.wdRelativeHorizontalPositionColumn;
		internal WdRelativeVerticalPosition RelV = WdRelativeVerticalPosition.wdRelativeVerticalPositionParagraph;
		internal float Brightness = 0.5f, Contrast = 0.5f;
		internal MsoPictureColorType Color = MsoPictureColorType.msoPictureAutomatic;
		internal LineFormat Line = new LineFormat();
		internal FillFormat Fill = new FillFormat();
		internal List<Pic> Children;

		internal void Check()
		{
			if (Deleted) throw new System.Runtime.InteropServices.COMException("The object has been deleted.");
		}

		internal void SetImage(byte[] data, string ext)
		{
			Image = data;
			Ext = ext.TrimStart('.').ToLowerInvariant();
			try
			{
				using (MemoryStream ms = new MemoryStream(data))
				using (System.Drawing.Image img = System.Drawing.Image.FromStream(ms))
				{
					float dx = img.HorizontalResolution > 1 ? img.HorizontalResolution : 96f;
					float dy = img.VerticalResolution > 1 ? img.VerticalResolution : 96f;
					NativeW = img.Width * 72f / dx;
					NativeH = img.Height * 72f / dy;
				}
			}
			catch (ArgumentException)
			{
				// A picture format this machine can't decode keeps the size it is shown at.
				NativeW = W;
				NativeH = H;
			}
		}

		internal Pic Clone()
		{
			Pic c = (Pic)MemberwiseClone();
			c.Line = Line.Clone();
			c.Fill = Fill.Clone();
			c.Wrapper = null;
			c.Drawing = null;
			c.Deleted = false;
			if (Children != null) c.Children = Children.Select(x => x.Clone()).ToList();
			return c;
		}

		internal void Read(XElement drawing, Package pkg, string part)
		{
			XElement box = drawing.Element(Ns.WP + "inline") ?? drawing.Element(Ns.WP + "anchor");
			Inline = box.Name.LocalName == "inline";
			XElement docPr = box.Element(Ns.WP + "docPr");
			int.TryParse((string)docPr?.Attribute("id"), out Id);
			Name = (string)docPr?.Attribute("name") ?? "";
			Descr = (string)docPr?.Attribute("descr") ?? "";
			if ((string)docPr?.Attribute("hidden") == "1") Visible = MsoTriState.msoFalse;
			XElement ext = box.Element(Ns.WP + "extent");
			W = Ns.P((string)ext?.Attribute("cx"));
			H = Ns.P((string)ext?.Attribute("cy"));
			DistT = Ns.P((string)box.Attribute("distT")); DistB = Ns.P((string)box.Attribute("distB"));
			DistL = Ns.P((string)box.Attribute("distL")); DistR = Ns.P((string)box.Attribute("distR"));
			XElement gd = box.Descendants(Ns.A + "graphicData").FirstOrDefault();
			XElement blip = box.Descendants(Ns.A + "blip").FirstOrDefault();
			string rid = (string)blip?.Attribute(Ns.R + "embed");
			XElement rel = rid == null ? null : pkg.Rels(part).Root.Elements().FirstOrDefault(x => (string)x.Attribute("Id") == rid && (string)x.Attribute("TargetMode") != "External");
			string target = rel == null ? null : Package.Resolve(part, (string)rel.Attribute("Target"));
			IsPicture = gd != null && (string)gd.Attribute("uri") == Ns.PicUri && target != null && pkg.Parts.ContainsKey(target);
			XElement xfrm = box.Descendants(Ns.A + "xfrm").FirstOrDefault();
			if (xfrm != null && xfrm.Attribute("rot") != null) Rotation = long.Parse((string)xfrm.Attribute("rot")) / 60000f;
			XElement locks = box.Descendants(Ns.A + "graphicFrameLocks").FirstOrDefault() ?? box.Descendants(Ns.A + "picLocks").FirstOrDefault();
			Lock = locks != null && (string)locks.Attribute("noChangeAspect") == "1" ? MsoTriState.msoTrue : MsoTriState.msoFalse;
			if (IsPicture)
			{
				SetImage(pkg.Parts[target], Path.GetExtension(target));
				XElement src = box.Descendants(Ns.A + "srcRect").FirstOrDefault();
				if (src != null)
				{
					CropL = Pct(src, "l") * NativeW; CropR = Pct(src, "r") * NativeW;
					CropT = Pct(src, "t") * NativeH; CropB = Pct(src, "b") * NativeH;
				}
				XElement ln = box.Descendants(Ns.PIC + "spPr").Elements(Ns.A + "ln").FirstOrDefault();
				if (ln != null && ln.Element(Ns.A + "noFill") == null)
				{
					Line.Visible = MsoTriState.msoTrue;
					Line.Weight = ln.Attribute("w") != null ? Ns.P((string)ln.Attribute("w")) : 0.75f;
				}
			}
			if (!Inline)
			{
				// Word's WrapFormat.Type reports wdWrapBehind for a shape behind the text; here
				// Wrap stays as read and only Behind is set.
				Behind = (string)box.Attribute("behindDoc") == "1";
				long.TryParse((string)box.Attribute("relativeHeight"), out Z);
				XElement ph = box.Element(Ns.WP + "positionH"), pv = box.Element(Ns.WP + "positionV");
				Left = Ns.P((string)ph?.Element(Ns.WP + "posOffset"));
				Top = Ns.P((string)pv?.Element(Ns.WP + "posOffset"));
				switch ((string)ph?.Attribute("relativeFrom"))
				{
					case "page": RelH = WdRelativeHorizontalPosition.wdRelativeHorizontalPositionPage; break;
					case "margin": RelH = WdRelativeHorizontalPosition.wdRelativeHorizontalPositionMargin; break;
					case "character": RelH = WdRelativeHorizontalPosition.wdRelativeHorizontalPositionCharacter; break;
					default: RelH = WdRelativeHorizontalPosition.wdRelativeHorizontalPositionColumn; break;
				}
				switch ((string)pv?.Attribute("relativeFrom"))
				{
					case "page": RelV = WdRelativeVerticalPosition.wdRelativeVerticalPositionPage; break;
					case "margin": RelV = WdRelativeVerticalPosition.wdRelativeVerticalPositionMargin; break;
					case "line": RelV = WdRelativeVerticalPosition.wdRelativeVerticalPositionLine; break;
					default: RelV = WdRelativeVerticalPosition.wdRelativeVerticalPositionParagraph; break;
				}
				XElement wrap = box.Elements().FirstOrDefault(x => x.Name.LocalName.StartsWith("wrap"));
				switch (wrap == null ? "wrapNone" : wrap.Name.LocalName)
				{
					case "wrapSquare": Wrap = WdWrapType.wdWrapSquare; break;
					case "wrapTight": Wrap = WdWrapType.wdWrapTight; break;
					case "wrapThrough": Wrap = WdWrapType.wdWrapThrough; break;
					case "wrapTopAndBottom": Wrap = WdWrapType.wdWrapTopBottom; break;
					default: Wrap = WdWrapType.wdWrapNone; break;
				}
				switch ((string)wrap?.Attribute("wrapText"))
				{
					case "left": Side = WdWrapSideType.wdWrapLeft; break;
					case "right": Side = WdWrapSideType.wdWrapRight; break;
					case "largest": Side = WdWrapSideType.wdWrapLargest; break;
					default: Side = WdWrapSideType.wdWrapBoth; break;
				}
			}
		}

		static float Pct(XElement e, string a) { return e.Attribute(a) == null ? 0f : int.Parse((string)e.Attribute(a)) / 100000f; }
		static int Pct(float crop, float size) { return size <= 0 ? 0 : (int)Math.Round(crop / size * 100000f); }

		/// <summary>Writes the picture as DrawingML, its image as a new media part of the story.</summary>
		internal XElement Write(Package pkg, XDocument rels, string part, ref int media)
		{
			media++;
			string mediaName = "word/media/image_s" + media + "." + Ext;
			pkg.Parts[mediaName] = Image;
			pkg.EnsureContentType(Ext, Ext == "jpg" || Ext == "jpeg" ? "image/jpeg" : Ext == "tif" ? "image/tiff" : "image/" + Ext);
			string rid = pkg.AddRel(rels, Ns.ImageRel, Relative(part, mediaName), false);
			XElement docPr = new XElement(Ns.WP + "docPr", new XAttribute("id", Id), new XAttribute("name", Name), new XAttribute("descr", Descr));
			if (Visible == MsoTriState.msoFalse) docPr.Add(new XAttribute("hidden", "1"));
			XElement srcRect = new XElement(Ns.A + "srcRect");
			if (CropL != 0) srcRect.Add(new XAttribute("l", Pct(CropL, NativeW)));
			if (CropT != 0) srcRect.Add(new XAttribute("t", Pct(CropT, NativeH)));
			if (CropR != 0) srcRect.Add(new XAttribute("r", Pct(CropR, NativeW)));
			if (CropB != 0) srcRect.Add(new XAttribute("b", Pct(CropB, NativeH)));
			XElement xfrm = new XElement(Ns.A + "xfrm", new XElement(Ns.A + "off", new XAttribute("x", 0), new XAttribute("y", 0)),
				new XElement(Ns.A + "ext", new XAttribute("cx", Ns.E(W)), new XAttribute("cy", Ns.E(H))));
			if (Rotation != 0) xfrm.AddFirst(new XAttribute("rot", (long)Math.Round(Rotation * 60000)));
			XElement spPr = new XElement(Ns.PIC + "spPr", xfrm, new XElement(Ns.A + "prstGeom", new XAttribute("prst", "rect"), new XElement(Ns.A + "avLst")));
			if (Line.Visible == MsoTriState.msoTrue) spPr.Add(new XElement(Ns.A + "ln", new XAttribute("w", Ns.E(Line.Weight)), new XElement(Ns.A + "solidFill", new XElement(Ns.A + "srgbClr", new XAttribute("val", (Line.ForeColor.RGB & 0xFFFFFF).ToString("X6"))))));
			XElement graphic = new XElement(Ns.A + "graphic", new XElement(Ns.A + "graphicData", new XAttribute("uri", Ns.PicUri),
				new XElement(Ns.PIC + "pic",
					new XElement(Ns.PIC + "nvPicPr", new XElement(Ns.PIC + "cNvPr", new XAttribute("id", 0), new XAttribute("name", Name)),
						new XElement(Ns.PIC + "cNvPicPr", new XElement(Ns.A + "picLocks", new XAttribute("noChangeAspect", Lock == MsoTriState.msoFalse ? "0" : "1")))),
					new XElement(Ns.PIC + "blipFill", new XElement(Ns.A + "blip", new XAttribute(Ns.R + "embed", rid)), srcRect,
						new XElement(Ns.A + "stretch", new XElement(Ns.A + "fillRect"))),
					spPr)));
			XElement extent = new XElement(Ns.WP + "extent", new XAttribute("cx", Ns.E(W)), new XAttribute("cy", Ns.E(H)));
			XElement frame = new XElement(Ns.WP + "cNvGraphicFramePr", new XElement(Ns.A + "graphicFrameLocks", new XAttribute("noChangeAspect", Lock == MsoTriState.msoFalse ? "0" : "1")));
			XElement box;
			if (Inline)
			{
				box = new XElement(Ns.WP + "inline", Dist(), extent, docPr, frame, graphic);
			}
			else
			{
				string wrapName = Wrap == WdWrapType.wdWrapSquare ? "wrapSquare" : Wrap == WdWrapType.wdWrapTight ? "wrapTight" : Wrap == WdWrapType.wdWrapThrough ? "wrapThrough" : Wrap == WdWrapType.wdWrapTopBottom ? "wrapTopAndBottom" : "wrapNone";
				XElement wrap = new XElement(Ns.WP + wrapName);
				if (wrapName == "wrapSquare" || wrapName == "wrapTight" || wrapName == "wrapThrough")
					wrap.Add(new XAttribute("wrapText", Side == WdWrapSideType.wdWrapLeft ? "left" : Side == WdWrapSideType.wdWrapRight ? "right" : Side == WdWrapSideType.wdWrapLargest ? "largest" : "bothSides"));
				if (wrapName == "wrapTight" || wrapName == "wrapThrough")
					wrap.Add(new XElement(Ns.WP + "wrapPolygon", new XAttribute("edited", "0"),
						new XElement(Ns.WP + "start", new XAttribute("x", 0), new XAttribute("y", 0)),
						new XElement(Ns.WP + "lineTo", new XAttribute("x", 0), new XAttribute("y", 21600)),
						new XElement(Ns.WP + "lineTo", new XAttribute("x", 21600), new XAttribute("y", 21600)),
						new XElement(Ns.WP + "lineTo", new XAttribute("x", 21600), new XAttribute("y", 0)),
						new XElement(Ns.WP + "lineTo", new XAttribute("x", 0), new XAttribute("y", 0))));
				string rh = RelH == WdRelativeHorizontalPosition.wdRelativeHorizontalPositionPage ? "page" : RelH == WdRelativeHorizontalPosition.wdRelativeHorizontalPositionMargin ? "margin" : RelH == WdRelativeHorizontalPosition.wdRelativeHorizontalPositionCharacter ? "character" : "column";
				string rv = RelV == WdRelativeVerticalPosition.wdRelativeVerticalPositionPage ? "page" : RelV == WdRelativeVerticalPosition.wdRelativeVerticalPositionMargin ? "margin" : RelV == WdRelativeVerticalPosition.wdRelativeVerticalPositionLine ? "line" : "paragraph";
				box = new XElement(Ns.WP + "anchor", Dist(), new XAttribute("simplePos", 0), new XAttribute("relativeHeight", Z),
					new XAttribute("behindDoc", Behind ? 1 : 0), new XAttribute("locked", 0), new XAttribute("layoutInCell", 1), new XAttribute("allowOverlap", 1),
					new XElement(Ns.WP + "simplePos", new XAttribute("x", 0), new XAttribute("y", 0)),
					new XElement(Ns.WP + "positionH", new XAttribute("relativeFrom", rh), new XElement(Ns.WP + "posOffset", Ns.E(Left))),
					new XElement(Ns.WP + "positionV", new XAttribute("relativeFrom", rv), new XElement(Ns.WP + "posOffset", Ns.E(Top))),
					extent, new XElement(Ns.WP + "effectExtent", new XAttribute("l", 0), new XAttribute("t", 0), new XAttribute("r", 0), new XAttribute("b", 0)),
					wrap, docPr, frame, graphic);
			}
			return new XElement(Ns.W + "drawing", box);
		}

		object[] Dist()
		{
			return new object[] { new XAttribute("distT", Ns.E(DistT)), new XAttribute("distB", Ns.E(DistB)), new XAttribute("distL", Ns.E(DistL)), new XAttribute("distR", Ns.E(DistR)) };
		}

		static string Relative(string part, string target)
		{
			string dir = part.Contains("/") ? part.Substring(0, part.LastIndexOf('/') + 1) : "";
			return target.StartsWith(dir) ? target.Substring(dir.Length) : "/" + target;
		}
	}
}
