// Stand-in for PowerPoint (Microsoft.Office.Interop.PowerPoint); PowerPoint can't run here, see README.md.
// Slides, designs and masters: each is one part of the .pptx whose shape tree holds its shapes.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Microsoft.Office.Core;

namespace Microsoft.Office.Interop.PowerPoint
{
	/// <summary>What slides and masters share: their part, its shapes, background and timing.</summary>
	internal class Sheet
	{
		internal readonly Presentation Pres;
		internal string Part;
		internal object Owner;
		readonly Dictionary<XElement, Shape> wrappers = new Dictionary<XElement, Shape>();

		internal Sheet(Presentation pres, string part) { Pres = pres; Part = part; }

		internal Package Pkg { get { return Pres.Pkg; } }
		internal XElement Root { get { return Part == null ? null : Pkg.Xml(Part).Root; } }
		internal XElement Tree { get { return Root == null ? null : Root.Element(Package.P + "cSld").Element(Package.P + "spTree"); } }

		internal Shape Wrap(XElement e)
		{
			Shape s;
			if (!wrappers.TryGetValue(e, out s)) wrappers[e] = s = new Shape(this, e);
			return s;
		}

		internal int NewId()
		{
			return Root.Descendants(Package.P + "cNvPr").Select(c => (int)c.Attribute("id")).DefaultIfEmpty(1).Max() + 1;
		}

		internal string AddImage(string file)
		{
			string ext = Path.GetExtension(file).ToLowerInvariant();
			string part = Pkg.NewName("ppt/media/image", ext);
			Pkg.Put(part, File.ReadAllBytes(file));
			return Pkg.AddRel(Part, "image", part, false);
		}

		internal Shapes Shapes { get { return new Shapes(this, Tree); } }

		internal ShapeRange Background
		{
			get
			{
				FillFormat fill = new FillFormat(this, create =>
				{
					XElement cSld = Root == null ? null : Root.Element(Package.P + "cSld");
					XElement bg = cSld == null ? null : cSld.Element(Package.P + "bg");
					XElement pr = bg == null ? null : bg.Element(Package.P + "bgPr");
					if (pr == null && create)
					{
						if (bg == null) cSld.AddFirst(bg = new XElement(Package.P + "bg"));
						bg.RemoveNodes();
						bg.Add(pr = new XElement(Package.P + "bgPr", new XElement(Package.A + "effectLst")));
					}
					return pr;
				}, false);
				return new ShapeRange(this, new List<Shape>(), fill);
			}
		}

		internal TimeLine TimeLine { get { return new TimeLine(this); } }
	}

	public class Slides : IEnumerable
	{
		readonly Presentation pres;
		readonly List<Slide> list = new List<Slide>();

		internal Slides(Presentation pres)
		{
			this.pres = pres;
			foreach (XElement id in IdList.Elements(Package.P + "sldId"))
				list.Add(new Slide(pres, pres.Pkg.Target(pres.Part, (string)id.Attribute(Package.R + "id")), id));
		}

		XElement IdList
		{
			get
			{
				XElement l = pres.Root.Element(Package.P + "sldIdLst");
				if (l == null) pres.Root.Element(Package.P + "sldMasterIdLst").AddAfterSelf(l = new XElement(Package.P + "sldIdLst"));
				return l;
			}
		}

		public int Count { get { return list.Count; } }
		public Slide Item(object Index) { return list[Convert.ToInt32(Index) - 1]; }
		public IEnumerator GetEnumerator() { return list.ToList().GetEnumerator(); }

		internal int IndexOf(Slide s) { return list.IndexOf(s) + 1; }

		/// <summary>A new slide with no shapes, on the first layout of the first master.</summary>
		public Slide Add(int Index, PpSlideLayout Layout)
		{
			// The Layout argument is not used here: the new slide always takes the first layout of
			// the first master and gets no placeholders, whereas PowerPoint applies the
			// PpSlideLayout passed and fills in that layout's placeholders.
			Package pkg = pres.Pkg;
			string master = pres.Designs.Item(1).SlideMaster.Sheet.Part;
			string layout = pkg.RelList(master).Where(r => ((string)r.Attribute("Type")).EndsWith("/slideLayout"))
				.Select(r => pkg.Target(master, (string)r.Attribute("Id"))).First();
			string part = pkg.NewName("ppt/slides/slide", ".xml");
			XNamespace p = Package.P, a = Package.A;
			pkg.Put(part, new XDocument(new XElement(p + "sld", new XAttribute(XNamespace.Xmlns + "a", a), new XAttribute(XNamespace.Xmlns + "r", Package.R),
				new XAttribute(XNamespace.Xmlns + "p", p), new XElement(p + "cSld", new XElement(p + "spTree",
					new XElement(p + "nvGrpSpPr", new XElement(p + "cNvPr", new XAttribute("id", 1), new XAttribute("name", "")), new XElement(p + "cNvGrpSpPr"), new XElement(p + "nvPr")),
					new XElement(p + "grpSpPr"))))),
				"application/vnd.openxmlformats-officedocument.presentationml.slide+xml");
			pkg.AddRel(part, "slideLayout", layout, false);
			string rId = pkg.AddRel(pres.Part, "slide", part, false);
			int newId = Math.Max(255, IdList.Elements().Select(e => (int)e.Attribute("id")).DefaultIfEmpty(255).Max()) + 1;
			XElement id = new XElement(p + "sldId", new XAttribute("id", newId), new XAttribute(Package.R + "id", rId));
			if (Index - 1 < list.Count) list[Index - 1].IdElement.AddBeforeSelf(id); else IdList.Add(id);
			Slide s = new Slide(pres, part, id);
			list.Insert(Index - 1, s);
			return s;
		}

		internal void Remove(Slide s) { list.Remove(s); }
	}

	public class Slide
	{
		internal readonly Sheet Sheet;
		internal readonly XElement IdElement;

		internal Slide(Presentation pres, string part, XElement id)
		{
			Sheet = new Sheet(pres, part) { Owner = this };
			IdElement = id;
		}

		public Shapes Shapes { get { return Sheet.Shapes; } }
		public ShapeRange Background { get { return Sheet.Background; } }
		public TimeLine TimeLine { get { return Sheet.TimeLine; } }
		public SlideShowTransition SlideShowTransition { get { return new SlideShowTransition(Sheet.Root); } }

		public void Delete()
		{
			Presentation pres = Sheet.Pres;
			pres.Pkg.RelList(pres.Part).Where(r => (string)r.Attribute("Id") == (string)IdElement.Attribute(Package.R + "id")).Remove();
			IdElement.Remove();
			Sheet.Pres.slides.Remove(this);
		}
	}

	public class SlideShowTransition
	{
		readonly XElement slide;
		internal SlideShowTransition(XElement slide) { this.slide = slide; }

		/// <summary>A hidden slide carries show="0".</summary>
		public MsoTriState Hidden
		{
			get { return (string)slide.Attribute("show") == "0" || (string)slide.Attribute("show") == "false" ? MsoTriState.msoTrue : MsoTriState.msoFalse; }
			set { slide.SetAttributeValue("show", value == MsoTriState.msoFalse ? null : "0"); }
		}
	}

	public class Designs : IEnumerable
	{
		readonly List<Design> list = new List<Design>();

		internal Designs(Presentation pres)
		{
			foreach (XElement id in pres.Root.Elements(Package.P + "sldMasterIdLst").Elements(Package.P + "sldMasterId"))
				list.Add(new Design(pres, pres.Pkg.Target(pres.Part, (string)id.Attribute(Package.R + "id")), list.Count + 1));
		}

		public Design Item(object Index) { return list[Convert.ToInt32(Index) - 1]; }
		public IEnumerator GetEnumerator() { return list.ToList().GetEnumerator(); }
	}

	/// <summary>A slide master with its theme; a .pptx has no title masters.</summary>
	public class Design
	{
		readonly Master master;
		readonly int index;
		readonly XElement theme;

		internal Design(Presentation pres, string masterPart, int index)
		{
			master = new Master(pres, masterPart, this);
			this.index = index;
			string themePart = pres.Pkg.TargetOfType(masterPart, "theme");
			theme = themePart == null ? new XElement("theme") : pres.Pkg.Xml(themePart).Root;
		}

		public int Index { get { return index; } }
		public string Name
		{
			get { return (string)theme.Attribute("name") ?? ""; }
			set { theme.SetAttributeValue("name", value); }
		}
		public Master SlideMaster { get { return master; } }
		public MsoTriState HasTitleMaster { get { return MsoTriState.msoFalse; } }
		public Master TitleMaster { get { throw new InvalidOperationException("This design has no title master."); } }
	}

	/// <summary>A slide, notes or handout master. A notes or handout master the file lacks has no shapes.</summary>
	public class Master
	{
		internal readonly Sheet Sheet;
		readonly Design design;

		internal Master(Presentation pres, string part, Design design)
		{
			Sheet = new Sheet(pres, part) { Owner = this };
			this.design = design;
		}

		public string Name
		{
			get
			{
				XElement cSld = Sheet.Root == null ? null : Sheet.Root.Element(Package.P + "cSld");
				string name = cSld == null ? null : (string)cSld.Attribute("name");
				if (!string.IsNullOrEmpty(name)) return name;
				return design != null ? "Slide Master" : Sheet.Root == null ? "Master" : Sheet.Root.Name.LocalName == "notesMaster" ? "Notes Master" : "Handout Master";
			}
		}
		public Design Design
		{
			get
			{
				if (design == null) throw new InvalidOperationException("Only a slide master has a design.");
				return design;
			}
		}
		public Shapes Shapes { get { return Sheet.Shapes; } }
		public ShapeRange Background { get { return Sheet.Background; } }
		public TimeLine TimeLine { get { return Sheet.TimeLine; } }
	}
}
