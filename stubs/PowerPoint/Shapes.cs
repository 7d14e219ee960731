// Stand-in for PowerPoint (Microsoft.Office.Interop.PowerPoint); PowerPoint can't run here, see README.md.
// Shapes are the elements of a shape tree (p:sp, p:pic, p:grpSp, ...); every property reads and writes that XML.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Microsoft.Office.Core;

namespace Microsoft.Office.Interop.PowerPoint
{
	public class Shapes : IEnumerable
	{
		internal readonly Sheet Sheet;
		readonly XElement container;
		static readonly string[] kinds = { "sp", "pic", "grpSp", "graphicFrame", "cxnSp" };

		internal Shapes(Sheet sheet, XElement container) { Sheet = sheet; this.container = container; }

		internal static IEnumerable<XElement> Elements(XElement c)
		{
			return c == null ? Enumerable.Empty<XElement>() : c.Elements().Where(e => e.Name.Namespace == Package.P && kinds.Contains(e.Name.LocalName));
		}

		List<Shape> List { get { return Elements(container).Select(Sheet.Wrap).ToList(); } }

		public object Parent { get { return Sheet.Owner; } }
		public IEnumerator GetEnumerator() { return List.GetEnumerator(); }

		public Shape Item(object Index)
		{
			Shape s = Index is string ? List.FirstOrDefault(x => x.Name == (string)Index) : List.ElementAtOrDefault(Convert.ToInt32(Index) - 1);
			if (s == null) throw new ArgumentException("No shape " + Index + " in this collection.");
			return s;
		}

		public ShapeRange Range(object Index)
		{
			object[] keys = Index as object[] ?? new[] { Index };
			return new ShapeRange(Sheet, keys.Select(Item).ToList(), null);
		}

		Shape Add(XElement e)
		{
			container.Add(e);
			return Sheet.Wrap(e);
		}

		/// <summary>
		/// LinkToFile and SaveWithDocument are ignored here, so the picture is always embedded,
		/// whereas PowerPoint links to the file when LinkToFile is msoTrue.
		/// </summary>
		public Shape AddPicture(string FileName, MsoTriState LinkToFile, MsoTriState SaveWithDocument, float Left, float Top, float Width, float Height)
		{
			XNamespace p = Package.P, a = Package.A;
			int id = Sheet.NewId();
			Shape s = Add(new XElement(p + "pic",
				new XElement(p + "nvPicPr", new XElement(p + "cNvPr", new XAttribute("id", id), new XAttribute("name", "Picture " + (id - 1))),
					new XElement(p + "cNvPicPr", new XElement(a + "picLocks", new XAttribute("noChangeAspect", 1))), new XElement(p + "nvPr")),
				new XElement(p + "blipFill", new XElement(a + "blip", new XAttribute(Package.R + "embed", Sheet.AddImage(FileName))),
					new XElement(a + "stretch", new XElement(a + "fillRect"))),
				new XElement(p + "spPr", Shape.NewXfrm(a + "xfrm", 0, 0, 0, 0), new XElement(a + "prstGeom", new XAttribute("prst", "rect"), new XElement(a + "avLst")))));
			SizeF native = s.NativeSize();
			s.SetBox(Left, Top, Width < 0 ? native.Width : Width, Height < 0 ? native.Height : Height);
			return s;
		}

		/// <summary>
		/// Type is ignored: every shape made here is a rectangle named "Rectangle n", whereas
		/// PowerPoint draws the autoshape that Type names.
		/// </summary>
		public Shape AddShape(MsoAutoShapeType Type, float Left, float Top, float Width, float Height)
		{
			XNamespace p = Package.P, a = Package.A;
			int id = Sheet.NewId();
			Shape s = Add(new XElement(p + "sp",
				new XElement(p + "nvSpPr", new XElement(p + "cNvPr", new XAttribute("id", id), new XAttribute("name", "Rectangle " + (id - 1))),
					new XElement(p + "cNvSpPr"), new XElement(p + "nvPr")),
				new XElement(p + "spPr", Shape.NewXfrm(a + "xfrm", 0, 0, 0, 0), new XElement(a + "prstGeom", new XAttribute("prst", "rect"), new XElement(a + "avLst"))),
				new XElement(p + "txBody", new XElement(a + "bodyPr"), new XElement(a + "lstStyle"), new XElement(a + "p"))));
			s.SetBox(Left, Top, Width, Height);
			if (Sheet.Pres.DefaultFormat != null) s.PutFormat(Sheet.Pres.DefaultFormat);
			return s;
		}

		/// <summary>Pastes what Shape.Copy put on the stand-in's clipboard.</summary>
		public ShapeRange Paste()
		{
			if (Shape.Clipboard == null) throw new InvalidOperationException("The clipboard holds no shape.");
			XElement e = Shape.CloneInto(Shape.Clipboard.Item1, Shape.Clipboard.Item2, Shape.Clipboard.Item3, Sheet);
			return new ShapeRange(Sheet, new List<Shape> { Add(e) }, null);
		}
	}

	/// <summary>
	/// Shapes can only be enumerated here; PowerPoint's GroupShapes also has Count and Item.
	/// </summary>
	public class GroupShapes : IEnumerable
	{
		readonly List<Shape> list;
		internal GroupShapes(List<Shape> list) { this.list = list; }
		public IEnumerator GetEnumerator() { return list.GetEnumerator(); }
	}

	public class ShapeRange
	{
		readonly Sheet sheet;
		readonly List<Shape> shapes;
		readonly FillFormat fill;
		Tags tags;

		/// <summary>Shapes of one sheet; a background is a range with no shapes and its own fill.</summary>
		internal ShapeRange(Sheet sheet, List<Shape> shapes, FillFormat fill)
		{
			this.sheet = sheet;
			this.shapes = shapes;
			this.fill = fill;
		}

		public int Count { get { return shapes.Count; } }
		public Shape Item(object Index)
		{
			return Index is string ? shapes.First(s => s.Name == (string)Index) : shapes[Convert.ToInt32(Index) - 1];
		}
		/// <summary>
		/// Only the first shape's fill is returned, so a change made through it reaches that shape
		/// alone; PowerPoint applies it to every shape of the range, and Tags below behaves the
		/// same way.
		/// </summary>
		public FillFormat Fill { get { return fill ?? shapes[0].Fill; } }
		public Tags Tags { get { return shapes.Count > 0 ? shapes[0].Tags : tags ?? (tags = new Tags(null, null, null)); } }

		/// <summary>Groups the shapes where the topmost of them stood.</summary>
		public Shape Group()
		{
			if (shapes.Count < 2) throw new InvalidOperationException("Grouping needs two shapes or more.");
			XElement container = shapes[0].E.Parent;
			if (shapes.Any(s => s.E.Parent != container)) throw new InvalidOperationException("The shapes are not in one collection.");
			double[][] boxes = shapes.Select(s => s.Box()).ToArray();
			double l = boxes.Min(b => b[0]), t = boxes.Min(b => b[1]);
			double r = boxes.Max(b => b[0] + b[2]), btm = boxes.Max(b => b[1] + b[3]);
			XNamespace p = Package.P, a = Package.A;
			int id = sheet.NewId();
			XElement xfrm = Shape.NewXfrm(a + "xfrm", l, t, r - l, btm - t);
			xfrm.Add(new XElement(a + "chOff", new XAttribute("x", (long)l), new XAttribute("y", (long)t)),
				new XElement(a + "chExt", new XAttribute("cx", (long)(r - l)), new XAttribute("cy", (long)(btm - t))));
			XElement g = new XElement(p + "grpSp",
				new XElement(p + "nvGrpSpPr", new XElement(p + "cNvPr", new XAttribute("id", id), new XAttribute("name", "Group " + (id - 1))),
					new XElement(p + "cNvGrpSpPr"), new XElement(p + "nvPr")),
				new XElement(p + "grpSpPr", xfrm));
			XElement top = shapes.Select(s => s.E).OrderBy(e => e.ElementsBeforeSelf().Count()).Last();
			top.AddAfterSelf(g);
			foreach (Shape s in shapes.OrderBy(s => s.E.ElementsBeforeSelf().Count()).ToList())
			{
				s.E.Remove();
				g.Add(s.E);
			}
			return sheet.Wrap(g);
		}
	}

	public class Shape
	{
		internal readonly Sheet Sheet;
		internal readonly XElement E;
		/// <summary>The stand-in's clipboard (Copy/Paste) and picked-up formatting (PickUp/Apply).</summary>
		internal static Tuple<XElement, Package, string> Clipboard;
		static XElement[] pickedUp;
		MsoTriState? lockAspect;
		AnimationSettings animation;

		internal Shape(Sheet sheet, XElement e) { Sheet = sheet; E = e; }

		XNamespace p { get { return Package.P; } }
		XNamespace a { get { return Package.A; } }
		XElement Nv
		{
			get
			{
				if (E.Document == null) throw new InvalidOperationException("The shape has been deleted.");
				return E.Elements().First();
			}
		}
		internal XElement CNvPr { get { return Nv.Element(p + "cNvPr"); } }
		internal XElement NvPr { get { return Nv.Element(p + "nvPr"); } }
		internal XElement SpPr(bool create) { return E.Element(p + "spPr") ?? E.Element(p + "grpSpPr"); }
		bool IsPic { get { return E.Name == p + "pic"; } }

		public int Id { get { return (int)CNvPr.Attribute("id"); } }
		public string Name { get { return (string)CNvPr.Attribute("name") ?? ""; } set { CNvPr.SetAttributeValue("name", value); } }
		public string AlternativeText
		{
			get { return (string)CNvPr.Attribute("descr") ?? ""; }
			set { CNvPr.SetAttributeValue("descr", string.IsNullOrEmpty(value) ? null : value); }
		}
		public MsoTriState Visible
		{
			get { string h = (string)CNvPr.Attribute("hidden"); return h == "1" || h == "true" ? MsoTriState.msoFalse : MsoTriState.msoTrue; }
			set { CNvPr.SetAttributeValue("hidden", value == MsoTriState.msoFalse ? "1" : null); }
		}
		public object Parent { get { return Sheet.Owner; } }

		public MsoShapeType Type
		{
			get
			{
				bool ph = NvPr != null && NvPr.Element(p + "ph") != null;
				switch (E.Name.LocalName)
				{
					case "pic":
						XElement blip = E.Element(p + "blipFill").Element(a + "blip");
						return ph ? MsoShapeType.msoPlaceholder : blip.Attribute(Package.R + "embed") == null && blip.Attribute(Package.R + "link") != null
							? MsoShapeType.msoLinkedPicture : MsoShapeType.msoPicture;
					case "sp":
						return ph ? MsoShapeType.msoPlaceholder : (string)Nv.Element(p + "cNvSpPr").Attribute("txBox") == "1" ? MsoShapeType.msoTextBox : MsoShapeType.msoAutoShape;
					case "grpSp": return MsoShapeType.msoGroup;
					case "cxnSp": return MsoShapeType.msoAutoShape;
					// A table or chart frame gives msoShapeTypeMixed here, unlike PowerPoint,
					// which reports msoTable or msoChart for it.
					default:
						XElement ole = E.Descendants(p + "oleObj").FirstOrDefault();
						return ole == null ? MsoShapeType.msoShapeTypeMixed : ole.Element(p + "link") != null ? MsoShapeType.msoLinkedOLEObject : MsoShapeType.msoEmbeddedOLEObject;
				}
			}
		}

		#region Position and size

		internal static XElement NewXfrm(XName name, double x, double y, double cx, double cy)
		{
			return new XElement(name, new XElement(Package.A + "off", new XAttribute("x", (long)x), new XAttribute("y", (long)y)),
				new XElement(Package.A + "ext", new XAttribute("cx", (long)cx), new XAttribute("cy", (long)cy)));
		}

		XElement Xfrm(bool create)
		{
			XElement holder = E.Name == p + "graphicFrame" ? E : SpPr(create);
			XName name = E.Name == p + "graphicFrame" ? p + "xfrm" : a + "xfrm";
			XElement x = holder.Element(name);
			if (x == null && create) holder.AddFirst(x = NewXfrm(name, 0, 0, 0, 0));
			return x;
		}

		/// <summary>Left, top, width and height in EMUs on the slide, through the groups the shape is in.</summary>
		internal double[] Box()
		{
			XElement x = Xfrm(false);
			double[] b = x == null ? new double[4] : new double[] { (long)x.Element(a + "off").Attribute("x"), (long)x.Element(a + "off").Attribute("y"),
				(long)x.Element(a + "ext").Attribute("cx"), (long)x.Element(a + "ext").Attribute("cy") };
			for (XElement g = E.Parent; g != null && g.Name == p + "grpSp"; g = g.Parent) b = Map(g, b, true);
			return b;
		}

		internal void SetBox(double[] b)
		{
			List<XElement> groups = new List<XElement>();
			for (XElement g = E.Parent; g != null && g.Name == p + "grpSp"; g = g.Parent) groups.Insert(0, g);
			foreach (XElement g in groups) b = Map(g, b, false);
			XElement x = Xfrm(true);
			x.Element(a + "off").SetAttributeValue("x", (long)Math.Round(b[0]));
			x.Element(a + "off").SetAttributeValue("y", (long)Math.Round(b[1]));
			x.Element(a + "ext").SetAttributeValue("cx", (long)Math.Round(Math.Max(0, b[2])));
			x.Element(a + "ext").SetAttributeValue("cy", (long)Math.Round(Math.Max(0, b[3])));
		}

		internal void SetBox(float l, float t, float w, float h) { SetBox(new double[] { l * 12700.0, t * 12700.0, w * 12700.0, h * 12700.0 }); }

		static double[] Map(XElement g, double[] b, bool up)
		{
			XElement x = g.Element(Package.P + "grpSpPr").Element(Package.A + "xfrm");
			if (x == null || x.Element(Package.A + "chExt") == null) return b;
			Func<XElement, string, double> v = (e, n) => (long)e.Attribute(n);
			XElement off = x.Element(Package.A + "off"), ext = x.Element(Package.A + "ext"), choff = x.Element(Package.A + "chOff"), chext = x.Element(Package.A + "chExt");
			double sx = v(chext, "cx") == 0 ? 1 : v(ext, "cx") / v(chext, "cx"), sy = v(chext, "cy") == 0 ? 1 : v(ext, "cy") / v(chext, "cy");
			if (up) return new[] { v(off, "x") + (b[0] - v(choff, "x")) * sx, v(off, "y") + (b[1] - v(choff, "y")) * sy, b[2] * sx, b[3] * sy };
			return new[] { v(choff, "x") + (b[0] - v(off, "x")) / sx, v(choff, "y") + (b[1] - v(off, "y")) / sy, b[2] / sx, b[3] / sy };
		}

		float Get(int i) { return (float)(Box()[i] / 12700.0); }
		void Set(int i, float value)
		{
			double[] b = Box();
			double old = b[i];
			b[i] = value * 12700.0;
			// With the aspect ratio locked, a new width or height changes the other side with it.
			if (i >= 2 && LockAspectRatio == MsoTriState.msoTrue && old > 0) b[5 - i] = b[5 - i] * b[i] / old;
			SetBox(b);
		}

		public float Left { get { return Get(0); } set { Set(0, value); } }
		public float Top { get { return Get(1); } set { Set(1, value); } }
		public float Width { get { return Get(2); } set { Set(2, value); } }
		public float Height { get { return Get(3); } set { Set(3, value); } }

		public float Rotation
		{
			get { XElement x = Xfrm(false); return x == null ? 0 : (float)((int?)x.Attribute("rot") ?? 0) / 60000f; }
			set { Xfrm(true).SetAttributeValue("rot", value == 0 ? null : (object)(int)Math.Round(value * 60000)); }
		}

		XElement Locks(bool create)
		{
			XElement c = Nv.Elements().ElementAt(1);
			XElement l = c.Elements().FirstOrDefault(e => e.Name.LocalName.EndsWith("Locks"));
			string kind = c.Name.LocalName.Substring(3, c.Name.LocalName.Length - 5);
			if (l == null && create) c.AddFirst(l = new XElement(a + (char.ToLower(kind[0]) + kind.Substring(1) + "Locks")));
			return l;
		}

		public MsoTriState LockAspectRatio
		{
			get { XElement l = Locks(false); string v = l == null ? null : (string)l.Attribute("noChangeAspect"); return v == "1" || v == "true" ? MsoTriState.msoTrue : MsoTriState.msoFalse; }
			set { Locks(true).SetAttributeValue("noChangeAspect", value == MsoTriState.msoFalse ? null : "1"); }
		}

		/// <summary>A picture's size at 100%: its pixels at its resolution, less its cropping.</summary>
		internal SizeF NativeSize()
		{
			if (!IsPic) throw new ArgumentException("Only a picture has an original size.");
			XElement blip = E.Element(p + "blipFill").Element(a + "blip");
			string part = Sheet.Pkg.Target(Sheet.Part, (string)blip.Attribute(Package.R + "embed"));
			using (Image img = Image.FromStream(new MemoryStream(Sheet.Pkg.Bytes(part))))
			{
				float dx = img.HorizontalResolution > 0 ? img.HorizontalResolution : 96, dy = img.VerticalResolution > 0 ? img.VerticalResolution : 96;
				PictureFormat pf = PictureFormat;
				return new SizeF(img.Width * 72f / dx * (1 - pf.Pct("l") - pf.Pct("r")), img.Height * 72f / dy * (1 - pf.Pct("t") - pf.Pct("b")));
			}
		}

		void Scale(int i, float Factor, MsoTriState RelativeToOriginalSize, MsoScaleFrom fScale)
		{
			double[] b = Box();
			double size = (RelativeToOriginalSize == MsoTriState.msoTrue ? (i == 2 ? NativeSize().Width : NativeSize().Height) * 12700.0 : b[i]) * Factor;
			double[] n = (double[])b.Clone();
			if (LockAspectRatio == MsoTriState.msoTrue && b[i] > 0) n[5 - i] = b[5 - i] * size / b[i];
			n[i] = size;
			double k = fScale == MsoScaleFrom.msoScaleFromMiddle ? 0.5 : fScale == MsoScaleFrom.msoScaleFromBottomRight ? 1 : 0;
			n[0] -= (n[2] - b[2]) * k;
			n[1] -= (n[3] - b[3]) * k;
			SetBox(n);
		}

		public void ScaleHeight(float Factor, MsoTriState RelativeToOriginalSize, MsoScaleFrom fScale) { Scale(3, Factor, RelativeToOriginalSize, fScale); }
		public void ScaleWidth(float Factor, MsoTriState RelativeToOriginalSize, MsoScaleFrom fScale) { Scale(2, Factor, RelativeToOriginalSize, fScale); }

		#endregion

		#region Formats

		public FillFormat Fill { get { return new FillFormat(Sheet, SpPr, IsPic); } }
		public LineFormat Line { get { return new LineFormat(SpPr); } }
		public ShadowFormat Shadow { get { return new ShadowFormat(SpPr(false)); } }
		public ThreeDFormat ThreeD { get { return new ThreeDFormat(SpPr(false)); } }
		public PictureFormat PictureFormat
		{
			get
			{
				if (!IsPic) throw new InvalidOperationException("This member can only be accessed for a picture or OLE object.");
				return new PictureFormat(this, E.Element(p + "blipFill"));
			}
		}
		public Tags Tags { get { return new Tags(Sheet.Pres, Sheet.Part, create => CustData(create)); } }
		public ActionSettings ActionSettings { get { return new ActionSettings(this); } }
		public AnimationSettings AnimationSettings { get { return animation ?? (animation = new AnimationSettings()); } }
		public OLEFormat OLEFormat
		{
			get
			{
				XElement ole = E.Descendants(p + "oleObj").FirstOrDefault();
				if (ole == null) throw new InvalidOperationException("This shape is not an OLE object.");
				return new OLEFormat((string)ole.Attribute("progId") ?? "");
			}
		}
		/// <summary>
		/// This throws for every shape, even one that holds a diagram, unlike PowerPoint, which
		/// returns the diagram of a diagram shape.
		/// </summary>
		public Diagram Diagram { get { throw new InvalidOperationException("This shape is not a diagram."); } }

		XElement CustData(bool create)
		{
			XElement cd = NvPr.Element(p + "custDataLst");
			if (cd == null && create)
			{
				cd = new XElement(p + "custDataLst");
				XElement ext = NvPr.Element(p + "extLst");
				if (ext != null) ext.AddBeforeSelf(cd); else NvPr.Add(cd);
			}
			return cd;
		}

		static readonly string[] formatting = { "noFill", "solidFill", "gradFill", "blipFill", "pattFill", "grpFill", "ln", "effectLst", "effectDag", "scene3d", "sp3d" };

		internal XElement[] TakeFormat()
		{
			return SpPr(false).Elements().Where(e => formatting.Contains(e.Name.LocalName)).Select(e => new XElement(e)).ToArray();
		}

		internal void PutFormat(XElement[] format)
		{
			XElement spPr = SpPr(true);
			spPr.Elements().Where(e => formatting.Contains(e.Name.LocalName)).Remove();
			foreach (XElement e in format) SpPrOrder.Put(spPr, new XElement(e));
		}

		/// <summary>Copies the shape's fill, line and effects, for Apply to put on another shape.</summary>
		public void PickUp() { pickedUp = TakeFormat(); }

		public void Apply()
		{
			if (pickedUp == null) throw new InvalidOperationException("No formatting has been picked up.");
			PutFormat(pickedUp);
		}

		/// <summary>New shapes made with AddShape take this shape's fill, line and effects.</summary>
		public void SetShapesDefaultProperties() { Sheet.Pres.DefaultFormat = TakeFormat(); }

		#endregion

		#region Copies, groups, order

		/// <summary>A copy of a shape for a sheet: new ids, and its relationships carried over (tags get their own part).</summary>
		internal static XElement CloneInto(XElement src, Package pkg, string fromPart, Sheet to)
		{
			XElement e = new XElement(src);
			int id = to.NewId();
			foreach (XElement c in e.DescendantsAndSelf(Package.P + "cNvPr")) c.SetAttributeValue("id", id++);
			foreach (XAttribute at in e.DescendantsAndSelf().Attributes().Where(x => x.Name.Namespace == Package.R).ToList())
			{
				XElement rel = pkg.RelList(fromPart).FirstOrDefault(r => (string)r.Attribute("Id") == at.Value);
				if (rel == null) continue;
				string type = ((string)rel.Attribute("Type")).Substring(Package.RelType.Length);
				bool external = (string)rel.Attribute("TargetMode") == "External";
				string target = external ? (string)rel.Attribute("Target") : pkg.Target(fromPart, at.Value);
				if (type == "tags")
				{
					string part = to.Pkg.NewName("ppt/tags/tag", ".xml");
					to.Pkg.Put(part, new XDocument(pkg.Xml(target)), Tags.ContentType);
					at.Value = to.Pkg.AddRel(to.Part, "tags", part, false);
				}
				else if (to.Part != fromPart || to.Pkg != pkg)
				{
					if (to.Pkg != pkg && !external)
					{
						string part = to.Pkg.NewName("ppt/media/image", Path.GetExtension(target));
						to.Pkg.Put(part, pkg.Bytes(target));
						target = part;
					}
					at.Value = to.Pkg.AddRel(to.Part, type, target, external);
				}
			}
			return e;
		}

		public ShapeRange Duplicate()
		{
			XElement e = CloneInto(E, Sheet.Pkg, Sheet.Part, Sheet);
			E.AddAfterSelf(e);
			return new ShapeRange(Sheet, new List<Shape> { Sheet.Wrap(e) }, null);
		}

		/// <summary>
		/// The copy is kept only in a static field of this process; PowerPoint puts it on the
		/// Windows clipboard, where other programs can also paste it.
		/// </summary>
		public void Copy() { Clipboard = Tuple.Create(new XElement(E), Sheet.Pkg, Sheet.Part); }

		/// <summary>Removes the shape, and the animation effects of it and of the shapes in it.</summary>
		public void Delete()
		{
			foreach (XElement c in E.DescendantsAndSelf(p + "cNvPr")) new TimeLine(Sheet).Forget((int)c.Attribute("id"));
			E.Remove();
		}

		public GroupShapes GroupItems
		{
			get
			{
				if (E.Name != p + "grpSp") throw new InvalidOperationException("This shape is not a group.");
				return new GroupShapes(Shapes.Elements(E).Select(Sheet.Wrap).ToList());
			}
		}

		/// <summary>Moves the group's shapes into the group's place, keeping where they are on the slide.</summary>
		public ShapeRange Ungroup()
		{
			List<Shape> items = Shapes.Elements(E).Select(Sheet.Wrap).ToList();
			List<double[]> boxes = items.Select(s => s.Box()).ToList();
			for (int i = 0; i < items.Count; i++)
			{
				items[i].E.Remove();
				E.AddBeforeSelf(items[i].E);
				items[i].SetBox(boxes[i]);
			}
			E.Remove();
			return new ShapeRange(Sheet, items, null);
		}

		public void ZOrder(MsoZOrderCmd ZOrderCmd)
		{
			XElement parent = E.Parent;
			List<XElement> order = Shapes.Elements(parent).ToList();
			int i = order.IndexOf(E);
			int to = ZOrderCmd == MsoZOrderCmd.msoBringToFront ? order.Count - 1 : ZOrderCmd == MsoZOrderCmd.msoSendToBack ? 0
				: ZOrderCmd == MsoZOrderCmd.msoBringForward ? Math.Min(order.Count - 1, i + 1) : Math.Max(0, i - 1);
			if (to == i) return;
			E.Remove();
			if (to > i) order[to].AddAfterSelf(E); else order[to].AddBeforeSelf(E);
		}

		#endregion
	}

	/// <summary>The schema's order of a shape's properties (p:spPr, p:bgPr).</summary>
	internal static class SpPrOrder
	{
		static int Rank(XElement e)
		{
			switch (e.Name.LocalName)
			{
				case "xfrm": return 0;
				case "custGeom": case "prstGeom": return 1;
				case "noFill": case "solidFill": case "gradFill": case "blipFill": case "pattFill": case "grpFill": return 2;
				case "ln": return 3;
				case "effectLst": case "effectDag": return 4;
				case "scene3d": return 5;
				case "sp3d": return 6;
				default: return 7;
			}
		}

		/// <summary>Puts the element in its place, in the stead of one of its kind.</summary>
		internal static void Put(XElement pr, XElement child)
		{
			int rank = Rank(child);
			XElement same = pr.Elements().FirstOrDefault(e => Rank(e) == rank);
			if (same != null) { same.ReplaceWith(child); return; }
			XElement next = pr.Elements().FirstOrDefault(e => Rank(e) > rank);
			if (next != null) next.AddBeforeSelf(child); else pr.Add(child);
		}
	}
}
