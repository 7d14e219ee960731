// Stand-in for PowerPoint (Microsoft.Office.Interop.PowerPoint); PowerPoint can't run here, see README.md.
// Fill, line, colour, picture and effect formats over a shape's properties; tags in their own parts.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Microsoft.Office.Core;

namespace Microsoft.Office.Interop.PowerPoint
{
	public enum PpColorSchemeIndex { ppSchemeColorMixed = -2, ppNotSchemeColor = 0, ppBackground = 1, ppForeground = 2, ppShadow = 3, ppTitle = 4, ppFill = 5, ppAccent1 = 6, ppAccent2 = 7, ppAccent3 = 8 }

	public class FillFormat
	{
		readonly Sheet sheet;
		readonly Func<bool, XElement> pr;
		readonly bool picture;
		static readonly string[] kinds = { "noFill", "solidFill", "gradFill", "blipFill", "pattFill", "grpFill" };
		ColorFormat back = new ColorFormat(null);

		/// <summary>pr gives the properties element that holds the fill; a picture without a fill shows none.</summary>
		internal FillFormat(Sheet sheet, Func<bool, XElement> pr, bool picture)
		{
			this.sheet = sheet;
			this.pr = pr;
			this.picture = picture;
		}

		XElement Current
		{
			get
			{
				XElement p = pr(false);
				return p == null ? null : p.Elements().FirstOrDefault(e => e.Name.Namespace == Package.A && kinds.Contains(e.Name.LocalName));
			}
		}

		void Replace(XElement fill) { SpPrOrder.Put(pr(true), fill); }

		public MsoFillType Type
		{
			get
			{
				XElement f = Current;
				switch (f == null ? "" : f.Name.LocalName)
				{
					case "blipFill": return f.Element(Package.A + "tile") != null ? MsoFillType.msoFillTextured : MsoFillType.msoFillPicture;
					case "gradFill": return MsoFillType.msoFillGradient;
					case "pattFill": return MsoFillType.msoFillPatterned;
					case "grpFill": return MsoFillType.msoFillBackground;
					default: return MsoFillType.msoFillSolid;
				}
			}
		}

		public MsoTriState Visible
		{
			get
			{
				XElement f = Current;
				if (f == null) return picture ? MsoTriState.msoFalse : MsoTriState.msoTrue;
				return f.Name.LocalName == "noFill" ? MsoTriState.msoFalse : MsoTriState.msoTrue;
			}
			set
			{
				if (value == MsoTriState.msoFalse) Replace(new XElement(Package.A + "noFill"));
				else if (Current == null || Current.Name.LocalName == "noFill") Solid();
			}
		}

		public void Solid()
		{
			Replace(new XElement(Package.A + "solidFill", new XElement(Package.A + "srgbClr", new XAttribute("val", "FFFFFF"))));
		}

		/// <summary>Fills with the picture in the file, kept in the presentation.</summary>
		public void UserPicture(string PictureFile)
		{
			Replace(new XElement(Package.A + "blipFill", new XAttribute("dpi", 0), new XAttribute("rotWithShape", 1),
				new XElement(Package.A + "blip", new XAttribute(Package.R + "embed", sheet.AddImage(PictureFile))),
				new XElement(Package.A + "srcRect"), new XElement(Package.A + "stretch", new XElement(Package.A + "fillRect"))));
		}

		public ColorFormat ForeColor
		{
			get
			{
				return new ColorFormat(create =>
				{
					XElement f = Current;
					if ((f == null || f.Name.LocalName != "solidFill") && create) { Solid(); f = Current; }
					return f != null && f.Name.LocalName == "solidFill" ? f : null;
				});
			}
		}
		/// <summary>
		/// BackColor keeps its colour only in memory and writes nothing, unlike PowerPoint, where
		/// it sets the second colour of a gradient or pattern fill.
		/// </summary>
		public ColorFormat BackColor { get { return back; } }
		/// <summary>
		/// Held on this object alone and never written to the fill's XML; PowerPoint applies it to
		/// the fill colour.
		/// </summary>
		public float Transparency { get; set; }
	}

	public class ColorFormat
	{
		readonly Func<bool, XElement> holder;
		int rgb;
		PpColorSchemeIndex scheme;
		static readonly string[] schemeNames = { "", "bg1", "tx1", "bg2", "tx2", "accent1", "accent2", "accent3", "accent4" };

		/// <summary>holder gives the fill element holding the colour, or null where the stand-in only keeps it.</summary>
		internal ColorFormat(Func<bool, XElement> holder) { this.holder = holder; }

		XElement Holder(bool create) { return holder == null ? null : holder(create); }

		/// <summary>RGB as Office has it: red in the low byte.</summary>
		public int RGB
		{
			get
			{
				XElement h = Holder(false), c = h == null ? null : h.Element(Package.A + "srgbClr");
				// Where the holder has a scheme colour or no colour at all, this gives the value
				// last set through this object (0 if none), not the resolved colour PowerPoint
				// would give.
				if (c == null) return rgb;
				int v = Convert.ToInt32((string)c.Attribute("val"), 16);
				return ((v >> 16) & 255) | (v & 0xFF00) | ((v & 255) << 16);
			}
			set
			{
				rgb = value;
				XElement h = Holder(true);
				if (h == null) return;
				h.RemoveNodes();
				h.Add(new XElement(Package.A + "srgbClr", new XAttribute("val", (((value & 255) << 16) | (value & 0xFF00) | ((value >> 16) & 255)).ToString("X6"))));
			}
		}

		public PpColorSchemeIndex SchemeColor
		{
			get
			{
				XElement h = Holder(false), c = h == null ? null : h.Element(Package.A + "schemeClr");
				if (c == null) return holder == null ? scheme : PpColorSchemeIndex.ppNotSchemeColor;
				int i = Array.IndexOf(schemeNames, (string)c.Attribute("val"));
				return i > 0 ? (PpColorSchemeIndex)i : PpColorSchemeIndex.ppNotSchemeColor;
			}
			set
			{
				if ((int)value <= 0 || (int)value >= schemeNames.Length) return;
				scheme = value;
				XElement h = Holder(true);
				if (h == null) return;
				h.RemoveNodes();
				h.Add(new XElement(Package.A + "schemeClr", new XAttribute("val", schemeNames[(int)value])));
			}
		}
	}

	public class LineFormat
	{
		readonly Func<bool, XElement> spPr;
		readonly ColorFormat back = new ColorFormat(null);

		internal LineFormat(Func<bool, XElement> spPr) { this.spPr = spPr; }

		XElement Ln(bool create)
		{
			XElement pr = spPr(create);
			XElement ln = pr == null ? null : pr.Element(Package.A + "ln");
			if (ln == null && create) SpPrOrder.Put(pr, ln = new XElement(Package.A + "ln"));
			return ln;
		}

		static readonly string[] fills = { "solidFill", "gradFill", "pattFill" };

		public MsoTriState Visible
		{
			get
			{
				XElement ln = Ln(false);
				return ln != null && ln.Elements().Any(e => fills.Contains(e.Name.LocalName)) ? MsoTriState.msoTrue : MsoTriState.msoFalse;
			}
			set
			{
				XElement ln = Ln(true);
				if (value == MsoTriState.msoFalse)
				{
					ln.Elements().Where(e => fills.Contains(e.Name.LocalName) || e.Name.LocalName == "noFill").Remove();
					ln.AddFirst(new XElement(Package.A + "noFill"));
				}
				else if (Visible == MsoTriState.msoFalse)
				{
					ln.Elements(Package.A + "noFill").Remove();
					ln.AddFirst(new XElement(Package.A + "solidFill", new XElement(Package.A + "srgbClr", new XAttribute("val", "000000"))));
				}
			}
		}

		public float Weight
		{
			get { XElement ln = Ln(false); return ln == null || ln.Attribute("w") == null ? 0.75f : (float)((long)ln.Attribute("w") / 12700.0); }
			set { Ln(true).SetAttributeValue("w", Emu.Of(value)); }
		}

		public ColorFormat ForeColor
		{
			get
			{
				return new ColorFormat(create =>
				{
					XElement ln = Ln(create), f = ln == null ? null : ln.Element(Package.A + "solidFill");
					if (f == null && create)
					{
						ln.Elements().Where(e => fills.Contains(e.Name.LocalName) || e.Name.LocalName == "noFill").Remove();
						ln.AddFirst(f = new XElement(Package.A + "solidFill"));
					}
					return f;
				});
			}
		}
		public ColorFormat BackColor { get { return back; } }
		/// <summary>
		/// The arrowhead, dash, pattern, style and transparency settings from here down are only
		/// kept on this object and write nothing to a:ln, unlike PowerPoint, which draws the line
		/// with them.
		/// </summary>
		public MsoArrowheadLength BeginArrowheadLength { get; set; }
		public MsoArrowheadStyle BeginArrowheadStyle { get; set; }
		public MsoArrowheadWidth BeginArrowheadWidth { get; set; }
		public MsoArrowheadLength EndArrowheadLength { get; set; }
		public MsoArrowheadStyle EndArrowheadStyle { get; set; }
		public MsoArrowheadWidth EndArrowheadWidth { get; set; }
		public MsoLineDashStyle DashStyle { get; set; }
		public MsoPatternType Pattern { get; set; }
		public MsoLineStyle Style { get; set; }
		public float Transparency { get; set; }
	}

	/// <summary>A picture's blip: its cropping (a:srcRect) and colour adjustments.</summary>
	public class PictureFormat
	{
		readonly Shape shape;
		readonly XElement blipFill;
		MsoTriState transparentBackground;
		int transparencyColor;

		internal PictureFormat(Shape shape, XElement blipFill) { this.shape = shape; this.blipFill = blipFill; }

		XElement Blip { get { return blipFill.Element(Package.A + "blip"); } }

		void PutInBlip(XElement e)
		{
			XElement ext = Blip.Element(Package.A + "extLst");
			if (ext != null) ext.AddBeforeSelf(e); else Blip.Add(e);
		}

		internal float Pct(string side)
		{
			XElement r = blipFill.Element(Package.A + "srcRect");
			return r == null ? 0 : ((int?)r.Attribute(side) ?? 0) / 100000f;
		}

		/// <summary>Cropping in points of the picture at its current scale.</summary>
		float Crop(string side, string other, int i)
		{
			return (float)(Pct(side) * shape.Box()[i] / (1 - Pct(side) - Pct(other)) / 12700.0);
		}

		/// <summary>Cropping shrinks or grows the shape on that side; the picture keeps its scale.</summary>
		void SetCrop(string side, string other, int i, float value)
		{
			double[] b = shape.Box();
			double full = b[i] / (1 - Pct(side) - Pct(other));
			double pct = value * 12700.0 / full, old = Pct(side);
			b[i] = full * (1 - pct - Pct(other));
			if (side == "l" || side == "t") b[i - 2] += (pct - old) * full;
			XElement r = blipFill.Element(Package.A + "srcRect");
			if (r == null) Blip.AddAfterSelf(r = new XElement(Package.A + "srcRect"));
			r.SetAttributeValue(side, pct == 0 ? null : (object)(int)Math.Round(pct * 100000));
			shape.SetBox(b);
		}

		public float CropLeft { get { return Crop("l", "r", 2); } set { SetCrop("l", "r", 2, value); } }
		public float CropRight { get { return Crop("r", "l", 2); } set { SetCrop("r", "l", 2, value); } }
		public float CropTop { get { return Crop("t", "b", 3); } set { SetCrop("t", "b", 3, value); } }
		public float CropBottom { get { return Crop("b", "t", 3); } set { SetCrop("b", "t", 3, value); } }

		float Lum(string attr)
		{
			XElement lum = Blip.Element(Package.A + "lum");
			return 0.5f + ((int?)(lum == null ? null : lum.Attribute(attr)) ?? 0) / 200000f;
		}

		void SetLum(string attr, float value)
		{
			XElement lum = Blip.Element(Package.A + "lum");
			if (lum == null) PutInBlip(lum = new XElement(Package.A + "lum"));
			int v = (int)Math.Round((value - 0.5f) * 200000);
			lum.SetAttributeValue(attr, v == 0 ? null : (object)v);
			if (!lum.HasAttributes) lum.Remove();
		}

		public float Brightness { get { return Lum("bright"); } set { SetLum("bright", value); } }
		public float Contrast { get { return Lum("contrast"); } set { SetLum("contrast", value); } }

		public MsoPictureColorType ColorType
		{
			get
			{
				if (Blip.Element(Package.A + "grayscl") != null) return MsoPictureColorType.msoPictureGrayscale;
				if (Blip.Element(Package.A + "biLevel") != null) return MsoPictureColorType.msoPictureBlackAndWhite;
				return MsoPictureColorType.msoPictureAutomatic;
			}
			set
			{
				Blip.Elements().Where(e => e.Name.LocalName == "grayscl" || e.Name.LocalName == "biLevel").Remove();
				if (value == MsoPictureColorType.msoPictureGrayscale) PutInBlip(new XElement(Package.A + "grayscl"));
				else if (value == MsoPictureColorType.msoPictureBlackAndWhite) PutInBlip(new XElement(Package.A + "biLevel", new XAttribute("thresh", 50000)));
				else if (value == MsoPictureColorType.msoPictureWatermark) { Brightness = 0.85f; Contrast = 0.15f; }
			}
		}

		/// <summary>A colour made transparent is an a:clrChange in the blip.</summary>
		public MsoTriState TransparentBackground
		{
			get { return Blip.Element(Package.A + "clrChange") != null ? MsoTriState.msoTrue : transparentBackground; }
			// Setting only stores the value and adds no a:clrChange, so the picture shows no
			// change, unlike in PowerPoint.
			set { transparentBackground = value; }
		}

		public int TransparencyColor
		{
			get
			{
				XElement c = Blip.Elements(Package.A + "clrChange").Elements(Package.A + "clrFrom").Elements(Package.A + "srgbClr").FirstOrDefault();
				if (c == null) return transparencyColor;
				int v = Convert.ToInt32((string)c.Attribute("val"), 16);
				return ((v >> 16) & 255) | (v & 0xFF00) | ((v & 255) << 16);
			}
			// Kept only in memory; the blip's a:clrChange is neither written nor changed.
			set { transparencyColor = value; }
		}
	}

	public class ShadowFormat
	{
		readonly XElement spPr;
		internal ShadowFormat(XElement spPr) { this.spPr = spPr; }
		public MsoTriState Visible
		{
			// Write-only here, and only msoFalse has an effect, removing the outer shadow.
			// PowerPoint can also read this property and adds a shadow for msoTrue.
			set { if (value == MsoTriState.msoFalse && spPr != null) spPr.Elements(Package.A + "effectLst").Elements(Package.A + "outerShdw").Remove(); }
		}
	}

	public class ThreeDFormat
	{
		readonly XElement spPr;
		internal ThreeDFormat(XElement spPr) { this.spPr = spPr; }
		public MsoTriState Visible
		{
			// Here too, only msoFalse works, removing the 3-D scene and shape settings; msoTrue is
			// ignored.
			set { if (value == MsoTriState.msoFalse && spPr != null) spPr.Elements().Where(e => e.Name.LocalName == "scene3d" || e.Name.LocalName == "sp3d").Remove(); }
		}
	}

	public class OLEFormat
	{
		internal OLEFormat(string progId) { ProgID = progId; }
		public string ProgID { get; private set; }
	}

	public class Diagram
	{
		internal Diagram() { }
		/// <summary>
		/// Always null here, where PowerPoint gives the diagram's node collection.
		/// </summary>
		public object Nodes { get { return null; } }
	}

	/// <summary>Named values kept in a tags part (p:tagLst) that the owner's p:custDataLst points at. Names are upper case.</summary>
	public class Tags
	{
		internal const string ContentType = "application/vnd.openxmlformats-officedocument.presentationml.tags+xml";
		readonly Presentation pres;
		readonly string part;
		readonly Func<bool, XElement> holder;
		readonly XElement memory = new XElement("tagLst");

		/// <summary>holder gives the owner's p:custDataLst; without one the tags are kept in memory.</summary>
		internal Tags(Presentation pres, string part, Func<bool, XElement> holder)
		{
			this.pres = pres;
			this.part = part;
			this.holder = holder;
		}

		XElement List(bool create)
		{
			if (holder == null) return memory;
			XElement cd = holder(create);
			if (cd == null) return null;
			XElement t = cd.Element(Package.P + "tags");
			if (t != null) return pres.Pkg.Xml(pres.Pkg.Target(part, (string)t.Attribute(Package.R + "id"))).Root;
			if (!create) return null;
			string name = pres.Pkg.NewName("ppt/tags/tag", ".xml");
			XDocument doc = new XDocument(new XElement(Package.P + "tagLst", new XAttribute(XNamespace.Xmlns + "p", Package.P)));
			pres.Pkg.Put(name, doc, ContentType);
			cd.Add(new XElement(Package.P + "tags", new XAttribute(Package.R + "id", pres.Pkg.AddRel(part, "tags", name, false))));
			return doc.Root;
		}

		IEnumerable<XElement> All { get { XElement l = List(false); return l == null ? Enumerable.Empty<XElement>() : l.Elements(); } }

		public int Count { get { return All.Count(); } }

		/// <summary>The value of the tag, or "" when there is none.</summary>
		public string Item(string Name)
		{
			XElement t = All.FirstOrDefault(e => string.Equals((string)e.Attribute("name"), Name, StringComparison.OrdinalIgnoreCase));
			return t == null ? "" : (string)t.Attribute("val");
		}

		public void Add(string Name, string Value)
		{
			XElement t = All.FirstOrDefault(e => string.Equals((string)e.Attribute("name"), Name, StringComparison.OrdinalIgnoreCase));
			if (t == null) List(true).Add(t = new XElement(Package.P + "tag", new XAttribute("name", Name.ToUpperInvariant())));
			t.SetAttributeValue("val", Value);
		}
	}
}
