// Stand-in for the Word object model (Microsoft.Office.Interop.Word): ranges, sections, headers
// and footers, shapes and inline shapes with their formats, hyperlinks. Word can't run here;
// see README.md.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Xml.Linq;
using Microsoft.Office.Core;

namespace Microsoft.Office.Interop.Word
{
	public class Range
	{
		internal Story Story;
		int start, end;
		internal Range(Story story, int start, int end) { Story = story; this.start = start; this.end = end; }

		public int Start { get { return start; } }
		public int End { get { return end; } }
		public Application Application { get { return Story.Doc.App; } }
		public InlineShapes InlineShapes { get { return new InlineShapes(Story, start, end); } }
		public ShapeRange ShapeRange { get { return new ShapeRange(Story.AnchorPics(start, end)); } }
		public void Select() { Story.Doc.App.Selection.Set(Story.Doc, this); }

		public void InsertAfter(string Text)
		{
			List<Story.Item> items = Story.Walk();
			Story.Item last = items.LastOrDefault(i => i.Start < end && i.Length > 0 && !i.IsDrawing && i.El != i.Para) ?? items.FirstOrDefault(i => i.Start >= end);
			XElement run = new XElement(Ns.W + "r", new XElement(Ns.W + "t", new XAttribute(XNamespace.Xml + "space", "preserve"), Text));
			if (last == null) return;
			if (last.El == last.Para) last.Para.Add(run);
			else (last.El.Ancestors(Ns.W + "r").FirstOrDefault() ?? last.El).AddAfterSelf(run);
			end += Text.Length;
		}

		public void Paste() { PasteAt(); }

		internal object PasteAt()
		{
			Pic clip = Story.Doc.App.Clipboard;
			if (clip == null) throw new COMException("The clipboard is empty.");
			Pic p = Story.Doc.Place(clip.Clone(), Story, start);
			if (p.Inline) return new InlineShape(p);
			return new Shape(p);
		}
	}

	public class Characters
	{
		Story story;
		internal Characters(Story story) { this.story = story; }
		public Range First { get { return new Range(story, 0, Math.Min(1, story.Length)); } }
		public Range Last { get { int n = story.Length; return new Range(story, Math.Max(0, n - 1), n); } }
	}

	public class Sections
	{
		Document doc;
		internal Sections(Document doc) { this.doc = doc; }
		/// <summary>
		/// Only index 1 is accepted and any other index throws, so every document here has one
		/// section; in Word a document can have several, and Item returns any of them by its index.
		/// </summary>
		public Section Item(int Index)
		{
			if (Index != 1) throw new COMException("The requested member of the collection does not exist.");
			return new Section(doc);
		}
		[System.Runtime.CompilerServices.IndexerName("_Default")]
		public Section this[int Index] { get { return Item(Index); } }
	}

	public class Section
	{
		Document doc;
		internal Section(Document doc) { this.doc = doc; }
		public HeadersFooters Headers { get { return new HeadersFooters(doc, true); } }
		public HeadersFooters Footers { get { return new HeadersFooters(doc, false); } }
	}

	public class HeadersFooters : IEnumerable
	{
		Document doc;
		bool header;
		internal HeadersFooters(Document doc, bool header) { this.doc = doc; this.header = header; }
		public HeaderFooter this[WdHeaderFooterIndex Index] { get { return new HeaderFooter(doc, header, Index); } }
		public IEnumerator GetEnumerator()
		{
			foreach (WdHeaderFooterIndex i in new[] { WdHeaderFooterIndex.wdHeaderFooterPrimary, WdHeaderFooterIndex.wdHeaderFooterFirstPage, WdHeaderFooterIndex.wdHeaderFooterEvenPages })
				yield return new HeaderFooter(doc, header, i);
		}
	}

	public class HeaderFooter
	{
		Story story;
		internal HeaderFooter(Document doc, bool header, WdHeaderFooterIndex idx)
		{
			story = doc.HeaderFooters.FirstOrDefault(s => s.IsHeader == header && s.Index == idx);
			if (story == null)
			{
				XDocument x = new XDocument(new XElement(Ns.W + (header ? "hdr" : "ftr"), new XElement(Ns.W + "p")));
				story = new Story { Doc = doc, PartName = null, Xml = x, Root = x.Root, Index = idx, IsHeader = header };
				Exists = false;
			}
			else Exists = true;
		}
		public bool Exists { get; private set; }
		public Range Range { get { return new Range(story, 0, story.Length); } }
		public Shapes Shapes { get { return new Shapes(story.Doc, story); } }
	}

	public class Shapes : IEnumerable
	{
		Document doc;
		Story story;
		internal Shapes(Document doc, Story story) { this.doc = doc; this.story = story; }
		List<Pic> List { get { return story.AnchorPics(0, int.MaxValue); } }
		public int Count { get { return List.Count; } }
		public Application Application { get { return doc.App; } }
		public IEnumerator GetEnumerator() { return List.Select(p => (object)Shape.Of(p)).ToList().GetEnumerator(); }

		/// <summary>
		/// LinkToFile and SaveWithDocument are ignored, and the image bytes are always embedded;
		/// Word links to the file when LinkToFile is true. An Anchor range from a different story
		/// falls back to position 0 of this story.
		/// </summary>
		public Shape AddPicture(string FileName, ref object LinkToFile, ref object SaveWithDocument, ref object Left, ref object Top, ref object Width, ref object Height, ref object Anchor)
		{
			Pic p = new Pic { Inline = false, IsPicture = true, Wrap = WdWrapType.wdWrapNone };
			p.SetImage(File.ReadAllBytes(Ns.Path(FileName)), Path.GetExtension(FileName));
			p.W = Width is float ? (float)Width : p.NativeW;
			p.H = Height is float ? (float)Height : p.NativeH;
			p.Left = Left is float ? (float)Left : 0f;
			p.Top = Top is float ? (float)Top : 0f;
			p.Z = story.AnchorPics(0, int.MaxValue).Select(x => x.Z).DefaultIfEmpty(0).Max() + 1;
			Range anchor = Anchor as Range;
			doc.Place(p, story, anchor != null && anchor.Story == story ? anchor.Start : 0);
			return Shape.Of(p);
		}

		public ShapeRange Range(ref object Index)
		{
			IEnumerable names = Index as IEnumerable;
			List<Pic> all = List;
			List<Pic> sel = new List<Pic>();
			foreach (object n in (Index is string ? new object[] { Index } : names.Cast<object>()))
			{
				Pic p = n is int ? all[(int)n - 1] : all.FirstOrDefault(x => x.Name == (string)n);
				if (p == null) throw new COMException("The item with the specified name wasn't found: " + n);
				sel.Add(p);
			}
			return new ShapeRange(sel);
		}
	}

	public class ShapeRange : IEnumerable
	{
		internal List<Pic> Pics;
		internal ShapeRange(List<Pic> pics) { Pics = pics; }
		public int Count { get { return Pics.Count; } }
		public IEnumerator GetEnumerator() { return Pics.Select(p => (object)Shape.Of(p)).ToList().GetEnumerator(); }

		public Shape Item(ref object Index)
		{
			object key = Index;
			Pic p = key is int ? ((int)key >= 1 && (int)key <= Pics.Count ? Pics[(int)key - 1] : null) : Pics.FirstOrDefault(x => x.Name == (string)key);
			if (p == null) throw new COMException("The index into the specified collection is out of bounds.");
			return Shape.Of(p);
		}

		/// <summary>
		/// Replace is ignored, and only the first shape of the range is selected; in Word,
		/// ShapeRange.Select selects every shape in the range.
		/// </summary>
		public void Select(ref object Replace)
		{
			if (Pics.Count > 0) Pics[0].Doc.App.Selection.Set(Pics[0].Doc, Shape.Of(Pics[0]));
		}

		/// <summary>Groups the shapes into one floating group, anchored where the first one was.</summary>
		public Shape Group()
		{
			if (Pics.Count < 2) throw new COMException("This member can only be accessed for a group.");
			Pic first = Pics[0];
			Story story = first.Story;
			int pos = story.Walk().First(i => i.El == first.Drawing).Start;
			float l = Pics.Min(p => p.Left), t = Pics.Min(p => p.Top);
			Pic g = new Pic { Inline = false, IsPicture = false, Left = l, Top = t, W = Pics.Max(p => p.Left + p.W) - l, H = Pics.Max(p => p.Top + p.H) - t,
				Wrap = first.Wrap, Behind = first.Behind, Z = first.Z, RelH = first.RelH, RelV = first.RelV, Children = new List<Pic>() };
			foreach (Pic p in Pics) { p.Doc.Remove(p); p.Deleted = false; g.Children.Add(p); }
			first.Doc.Place(g, story, pos);
			g.Name = "Group " + g.Id;
			return Shape.Of(g);
		}
	}

	public class Shape
	{
		internal Pic P;
		internal Shape(Pic p) { P = p; }
		internal static Shape Of(Pic p) { if (!(p.Wrapper is Shape)) p.Wrapper = new Shape(p); return (Shape)p.Wrapper; }
		Pic C { get { P.Check(); return P; } }

		public Application Application { get { return P.Doc.App; } }
		public int ID { get { return C.Id; } }
		public string Name { get { return C.Name; } set { C.Name = value; } }
		public string AlternativeText { get { return C.Descr; } set { C.Descr = value; } }
		public MsoShapeType Type { get { return C.Children != null ? MsoShapeType.msoGroup : P.IsPicture ? MsoShapeType.msoPicture : MsoShapeType.msoAutoShape; } }
		public float Rotation { get { return C.Rotation; } set { C.Rotation = value; } }
		public MsoTriState Visible { get { return C.Visible; } set { C.Visible = value; } }
		public MsoTriState LockAspectRatio { get { return C.Lock; } set { C.Lock = value; } }
		public WdRelativeHorizontalPosition RelativeHorizontalPosition { get { return C.RelH; } set { C.RelH = value; } }
		public WdRelativeVerticalPosition RelativeVerticalPosition { get { return C.RelV; } set { C.RelV = value; } }
		public WrapFormat WrapFormat { get { return new WrapFormat(C); } }
		public FillFormat Fill { get { return C.Fill; } }
		public PictureFormat PictureFormat { get { return new PictureFormat(C); } }
		/// <summary>
		/// Every shape throws here, since this stub has no OLE objects; Word returns an OLEFormat
		/// for embedded or linked OLE objects.
		/// </summary>
		public OLEFormat OLEFormat { get { C.Check(); throw new COMException("This is not an OLE object."); } }
		public TextFrame TextFrame { get { return new TextFrame(C); } }
		/// <summary>
		/// This always throws; in Word, CanvasItems returns the canvas's shapes when the shape is a
		/// drawing canvas.
		/// </summary>
		public CanvasShapes CanvasItems { get { C.Check(); throw new COMException("This member can only be accessed for a drawing canvas."); } }

		public GroupShapes GroupItems
		{
			get
			{
				if (C.Children == null) throw new COMException("This member can only be accessed for a group.");
				return new GroupShapes(P.Children);
			}
		}

		public float Left
		{
			get { return C.Left; }
			set { if (C.Children != null) foreach (Pic c in P.Children) c.Left += value - P.Left; P.Left = value; }
		}

		public float Top
		{
			get { return C.Top; }
			set { if (C.Children != null) foreach (Pic c in P.Children) c.Top += value - P.Top; P.Top = value; }
		}

		public float Width
		{
			get { return C.W; }
			set { Resize(value, P.Lock == MsoTriState.msoTrue && P.W > 0 ? P.H * value / P.W : P.H); }
		}

		public float Height
		{
			get { return C.H; }
			set { Resize(P.Lock == MsoTriState.msoTrue && P.H > 0 ? P.W * value / P.H : P.W, value); }
		}

		void Resize(float w, float h)
		{
			C.Check();
			if (P.Children != null)
				foreach (Pic c in P.Children)
				{
					c.Left = P.Left + (c.Left - P.Left) * w / P.W; c.Top = P.Top + (c.Top - P.Top) * h / P.H;
					c.W *= w / P.W; c.H *= h / P.H;
				}
			P.W = w;
			P.H = h;
		}

		/// <summary>Scales relative to the picture's original size (RelativeToOriginalSize true) or
		/// to its current one.</summary>
		public void ScaleHeight(float Factor, MsoTriState RelativeToOriginalSize, MsoScaleFrom Scale)
		{
			// The Scale argument is ignored: Resize keeps Left and Top as they are, so the
			// top-left corner always stays fixed. In Word, MsoScaleFrom picks which part of the
			// shape stays in place.
			float h = (RelativeToOriginalSize == MsoTriState.msoTrue ? C.NativeH : C.H) * Factor;
			if (RelativeToOriginalSize == MsoTriState.msoTrue && !P.IsPicture) throw new COMException("This member can only be accessed for a picture.");
			Resize(P.Lock == MsoTriState.msoTrue ? P.W * h / P.H : P.W, h);
		}

		public void ScaleWidth(float Factor, MsoTriState RelativeToOriginalSize, MsoScaleFrom Scale)
		{
			float w = (RelativeToOriginalSize == MsoTriState.msoTrue ? C.NativeW : C.W) * Factor;
			if (RelativeToOriginalSize == MsoTriState.msoTrue && !P.IsPicture) throw new COMException("This member can only be accessed for a picture.");
			Resize(w, P.Lock == MsoTriState.msoTrue ? P.H * w / P.W : P.H);
		}

		public Range Anchor
		{
			get
			{
				C.Check();
				Story.Item it = P.Story.Walk().FirstOrDefault(i => i.El == P.Drawing);
				int pos = it == null ? 0 : it.Start;
				return new Range(P.Story, pos, pos);
			}
		}

		/// <summary>
		/// Replace is ignored, and the selection is always replaced by this shape; in Word, a false
		/// Replace adds the shape to the current selection.
		/// </summary>
		public void Select(ref object Replace) { C.Check(); P.Doc.App.Selection.Set(P.Doc, this); }
		public void Delete() { C.Check(); P.Doc.Remove(P); }

		public Shape Duplicate()
		{
			Pic d = C.Clone();
			d.Name = "";
			d.Left += 10f;
			d.Top += 10f;
			int pos = Anchor.Start;
			P.Doc.Place(d, P.Story, pos);
			return Of(d);
		}

		/// <summary>Keeps this shape's line, fill and picture colouring for Apply.</summary>
		public void PickUp() { P.Doc.App.PickedUp = C.Clone(); }

		public void Apply()
		{
			Pic src = P.Doc.App.PickedUp;
			if (src == null) throw new COMException("No format has been picked up.");
			C.Line = src.Line.Clone();
			P.Fill = src.Fill.Clone();
			P.Brightness = src.Brightness;
			P.Contrast = src.Contrast;
			P.Color = src.Color;
		}

		public void ZOrder(MsoZOrderCmd ZOrderCmd)
		{
			List<Pic> all = C.Story.AnchorPics(0, int.MaxValue);
			switch (ZOrderCmd)
			{
				case MsoZOrderCmd.msoBringToFront: P.Z = all.Max(x => x.Z) + 1; break;
				case MsoZOrderCmd.msoSendToBack: P.Z = Math.Max(0, all.Min(x => x.Z) - 1); break;
				case MsoZOrderCmd.msoBringForward: P.Z++; break;
				case MsoZOrderCmd.msoSendBackward: P.Z = Math.Max(0, P.Z - 1); break;
				case MsoZOrderCmd.msoBringInFrontOfText: P.Behind = false; break;
				case MsoZOrderCmd.msoSendBehindText: P.Behind = true; break;
			}
		}

		public ShapeRange Ungroup()
		{
			if (C.Children == null) throw new COMException("This member can only be accessed for a group.");
			int pos = Anchor.Start;
			List<Pic> parts = P.Children;
			P.Doc.Remove(P);
			foreach (Pic c in parts)
			{
				int id = c.Id;
				P.Doc.Place(c, P.Story, pos);
				c.Id = id;
				c.Deleted = false;
				c.Wrapper = null;
			}
			return new ShapeRange(parts);
		}
	}

	public class GroupShapes
	{
		List<Pic> list;
		internal GroupShapes(List<Pic> list) { this.list = list; }
		public int Count { get { return list.Count; } }
		public Shape Item(ref object Index) { object key = Index; return Shape.Of(key is int ? list[(int)key - 1] : list.First(x => x.Name == (string)key)); }
	}

	public class CanvasShapes
	{
		public int Count { get { return 0; } }
		public Shape Item(ref object Index) { throw new COMException("The index into the specified collection is out of bounds."); }
		public Shape AddPicture(string FileName, ref object LinkToFile, ref object SaveWithDocument, ref object Left, ref object Top, ref object Width, ref object Height)
		{
			throw new COMException("This member can only be accessed for a drawing canvas.");
		}
	}

	public class InlineShapes : IEnumerable
	{
		Story story;
		int start, end;
		internal InlineShapes(Story story, int start, int end) { this.story = story; this.start = start; this.end = end; }
		List<Pic> List { get { return story.InlinePics(start, end); } }
		public int Count { get { return List.Count; } }
		public Application Application { get { return story.Doc.App; } }
		public InlineShape Item(int Index) { return InlineShape.Of(List[Index - 1]); }
		public IEnumerator GetEnumerator() { return List.Select(p => (object)InlineShape.Of(p)).ToList().GetEnumerator(); }

		/// <summary>
		/// LinkToFile and SaveWithDocument are ignored, and the picture is always embedded; Word
		/// links to the file when LinkToFile is true.
		/// </summary>
		public InlineShape AddPicture(string FileName, ref object LinkToFile, ref object SaveWithDocument, ref object Range)
		{
			Pic p = new Pic { Inline = true, IsPicture = true };
			p.SetImage(File.ReadAllBytes(Ns.Path(FileName)), Path.GetExtension(FileName));
			p.W = p.NativeW;
			p.H = p.NativeH;
			Range r = Range as Range;
			story.Doc.Place(p, r != null ? r.Story : story, r != null ? r.Start : start);
			return InlineShape.Of(p);
		}
	}

	public class InlineShape
	{
		internal Pic P;
		internal InlineShape(Pic p) { P = p; }
		internal static InlineShape Of(Pic p) { if (!(p.Wrapper is InlineShape)) p.Wrapper = new InlineShape(p); return (InlineShape)p.Wrapper; }
		Pic C { get { P.Check(); return P; } }

		public Application Application { get { return P.Doc.App; } }
		/// <summary>
		/// Only picture and chart are reported here; Word has many more inline shape types.
		/// </summary>
		public WdInlineShapeType Type { get { return C.IsPicture ? WdInlineShapeType.wdInlineShapePicture : WdInlineShapeType.wdInlineShapeChart; } }
		public string AlternativeText { get { return C.Descr; } set { C.Descr = value; } }
		public MsoTriState LockAspectRatio { get { return C.Lock; } set { C.Lock = value; } }
		public FillFormat Fill { get { return C.Fill; } }
		public LineFormat Line { get { return C.Line; } }
		public PictureFormat PictureFormat { get { return new PictureFormat(C); } }
		public OLEFormat OLEFormat { get { C.Check(); throw new COMException("This is not an OLE object."); } }
		/// <summary>
		/// Each read returns a new object, so a Visible value set on it is lost; in Word, shadow
		/// and 3-D settings persist on the shape.
		/// </summary>
		public EffectFormat Shadow { get { C.Check(); return new EffectFormat(); } }
		public EffectFormat ThreeD { get { C.Check(); return new EffectFormat(); } }

		/// <summary>Percent of the picture's original size.</summary>
		public float ScaleHeight { get { return C.NativeH > 0 ? P.H / P.NativeH * 100f : 100f; } }
		public float ScaleWidth { get { return C.NativeW > 0 ? P.W / P.NativeW * 100f : 100f; } }

		public float Width
		{
			get { return C.W; }
			set { if (C.Lock == MsoTriState.msoTrue && P.W > 0) P.H = P.H * value / P.W; P.W = value; }
		}

		public float Height
		{
			get { return C.H; }
			set { if (C.Lock == MsoTriState.msoTrue && P.H > 0) P.W = P.W * value / P.H; P.H = value; }
		}

		public Range Range
		{
			get
			{
				C.Check();
				Story.Item it = P.Story.Walk().First(i => i.El == P.Drawing);
				return new Range(P.Story, it.Start, it.Start + 1);
			}
		}

		public void Select() { C.Check(); P.Doc.App.Selection.Set(P.Doc, this); }
		public void Delete() { C.Check(); P.Doc.Remove(P); }
	}

	public class EffectFormat
	{
		public MsoTriState Visible { get; set; } = MsoTriState.msoFalse;
	}

	public class PictureFormat
	{
		Pic p;
		internal PictureFormat(Pic p) { this.p = p; }
		Pic C { get { p.Check(); if (!p.IsPicture) throw new COMException("This member can only be accessed for a picture."); return p; } }
		public float Brightness { get { return C.Brightness; } set { C.Brightness = value; } }
		public float Contrast { get { return C.Contrast; } set { C.Contrast = value; } }
		public MsoPictureColorType ColorType { get { return C.Color; } set { C.Color = value; } }
		public float CropLeft { get { return C.CropL; } set { C.CropL = value; } }
		public float CropTop { get { return C.CropT; } set { C.CropT = value; } }
		public float CropRight { get { return C.CropR; } set { C.CropR = value; } }
		public float CropBottom { get { return C.CropB; } set { C.CropB = value; } }
		/// <summary>
		/// Both properties return a fixed value whatever the picture is; Word reports the picture's
		/// actual transparency colour and background setting.
		/// </summary>
		public int TransparencyColor { get { return C.IsPicture ? 0 : 0; } }
		public MsoTriState TransparentBackground { get { return C.IsPicture ? MsoTriState.msoFalse : MsoTriState.msoFalse; } }
	}

	public class FillFormat
	{
		internal byte[] Picture;
		public MsoFillType Type { get; internal set; } = MsoFillType.msoFillSolid;
		public MsoTriState Visible { get; set; } = MsoTriState.msoFalse;
		public float Transparency { get; set; }
		public ColorFormat BackColor { get; private set; } = new ColorFormat { RGB = 0xFFFFFF };
		public ColorFormat ForeColor { get; private set; } = new ColorFormat { RGB = 0xFFFFFF };
		public void Solid() { Type = MsoFillType.msoFillSolid; Picture = null; Visible = MsoTriState.msoTrue; }
		public void UserPicture(string PictureFile) { Picture = File.ReadAllBytes(Ns.Path(PictureFile)); Type = MsoFillType.msoFillPicture; Visible = MsoTriState.msoTrue; }
		internal FillFormat Clone()
		{
			FillFormat f = (FillFormat)MemberwiseClone();
			f.BackColor = new ColorFormat { RGB = BackColor.RGB };
			f.ForeColor = new ColorFormat { RGB = ForeColor.RGB };
			return f;
		}
	}

	public class LineFormat
	{
		public ColorFormat BackColor { get; private set; } = new ColorFormat { RGB = 0xFFFFFF };
		public ColorFormat ForeColor { get; private set; } = new ColorFormat { RGB = 0 };
		public MsoArrowheadLength BeginArrowheadLength { get; set; } = MsoArrowheadLength.msoArrowheadLengthMedium;
		public MsoArrowheadStyle BeginArrowheadStyle { get; set; } = MsoArrowheadStyle.msoArrowheadNone;
		public MsoArrowheadWidth BeginArrowheadWidth { get; set; } = MsoArrowheadWidth.msoArrowheadWidthMedium;
		public MsoArrowheadLength EndArrowheadLength { get; set; } = MsoArrowheadLength.msoArrowheadLengthMedium;
		public MsoArrowheadStyle EndArrowheadStyle { get; set; } = MsoArrowheadStyle.msoArrowheadNone;
		public MsoArrowheadWidth EndArrowheadWidth { get; set; } = MsoArrowheadWidth.msoArrowheadWidthMedium;
		public MsoLineDashStyle DashStyle { get; set; } = MsoLineDashStyle.msoLineSolid;
		public MsoPatternType Pattern { get; set; } = MsoPatternType.msoPatternMixed;
		public MsoLineStyle Style { get; set; } = MsoLineStyle.msoLineSingle;
		public float Transparency { get; set; }
		public MsoTriState Visible { get; set; } = MsoTriState.msoFalse;
		public float Weight { get; set; } = 0.75f;
		internal LineFormat Clone()
		{
			LineFormat l = (LineFormat)MemberwiseClone();
			l.BackColor = new ColorFormat { RGB = BackColor.RGB };
			l.ForeColor = new ColorFormat { RGB = ForeColor.RGB };
			return l;
		}
	}

	public class ColorFormat
	{
		public int RGB { get; set; }
	}

	public class WrapFormat
	{
		Pic p;
		internal WrapFormat(Pic p) { this.p = p; }
		public float DistanceTop { get { return p.DistT; } set { p.DistT = value; } }
		public float DistanceBottom { get { return p.DistB; } set { p.DistB = value; } }
		public float DistanceLeft { get { return p.DistL; } set { p.DistL = value; } }
		public float DistanceRight { get { return p.DistR; } set { p.DistR = value; } }
		public WdWrapSideType Side { get { return p.Side; } set { p.Side = value; } }

		/// <summary>A picture with no wrapping that lies behind the text reads as wdWrapBehind.</summary>
		public WdWrapType Type
		{
			get { return p.Inline ? WdWrapType.wdWrapInline : p.Wrap == WdWrapType.wdWrapNone && p.Behind ? WdWrapType.wdWrapBehind : p.Wrap; }
			set
			{
				if (value == WdWrapType.wdWrapInline) throw new COMException("Converting a shape to an inline shape is not available.");
				if (value == WdWrapType.wdWrapBehind) { p.Wrap = WdWrapType.wdWrapNone; p.Behind = true; }
				else { p.Wrap = value; if (value == WdWrapType.wdWrapNone) p.Behind = false; }
			}
		}
	}

	public class TextFrame
	{
		Pic p;
		internal TextFrame(Pic p) { this.p = p; }

		/// <summary>The text inside a text box; pictures and groups have none.</summary>
		public Range ContainingRange
		{
			get
			{
				p.Check();
				XElement txbx = p.Drawing?.Descendants(Ns.W + "txbxContent").FirstOrDefault();
				if (txbx == null) throw new COMException("This object does not support attached text.");
				Story s = new Story { Doc = p.Doc, PartName = p.Story.PartName, Xml = p.Story.Xml, Root = txbx };
				return new Range(s, 0, s.Length);
			}
		}
	}

	public class OLEFormat
	{
		/// <summary>
		/// ProgID and ClassType are always empty here; Word gives the OLE object's actual
		/// identifiers.
		/// </summary>
		public string ProgID { get { return ""; } }
		public string ClassType { get { return ""; } }
	}

	public class PageSetup
	{
		XElement sect;
		internal PageSetup(XElement sect) { this.sect = sect; }
		float Twips(string a, float dflt)
		{
			string v = (string)sect?.Element(Ns.W + "pgSz")?.Attribute(Ns.W + a);
			return v == null ? dflt : int.Parse(v) / 20f;
		}
		public float PageWidth { get { return Twips("w", 612f); } }
		public float PageHeight { get { return Twips("h", 792f); } }
	}

	public class Hyperlinks : IEnumerable
	{
		Document doc;
		internal Hyperlinks(Document doc) { this.doc = doc; }
		public int Count { get { return doc.Links.Count; } }
		public IEnumerator GetEnumerator() { return doc.Links.ToList().GetEnumerator(); }

		/// <summary>Links the anchor's text (or picture) to the address, with a new relationship.</summary>
		public Hyperlink Add(object Anchor, ref object Address, ref object SubAddress, ref object ScreenTip, ref object TextToDisplay, ref object Target)
		{
			// Only a Range from the main document story is accepted; Word also accepts a Shape as
			// the anchor of a hyperlink.
			Range r = Anchor as Range;
			if (r == null || !r.Story.IsMain) throw new COMException("The anchor must be a range of the main document.");
			XDocument rels = doc.Pkg.Rels(doc.Pkg.MainPart);
			string address = Address as string ?? "";
			XElement link = new XElement(Ns.W + "hyperlink");
			if (address != "") link.Add(new XAttribute(Ns.R + "id", doc.Pkg.AddRel(rels, Ns.HyperlinkRel, address, true)));
			if (SubAddress is string && (string)SubAddress != "") link.Add(new XAttribute(Ns.W + "anchor", (string)SubAddress));
			if (ScreenTip is string && (string)ScreenTip != "") link.Add(new XAttribute(Ns.W + "tooltip", (string)ScreenTip));
			doc.Pkg.Put(Package.RelsOf(doc.Pkg.MainPart), rels);
			Story.Item it = r.Story.Walk().FirstOrDefault(i => i.Start == r.Start && i.El != i.Para);
			XElement run = it?.El.Ancestors(Ns.W + "r").FirstOrDefault();
			if (run != null) { run.AddBeforeSelf(link); run.Remove(); link.Add(run); }
			else r.Story.InsertRun(r.Start, new XElement(Ns.W + "t", TextToDisplay as string ?? address), false).ReplaceWith(link);
			Hyperlink h = new Hyperlink(doc, link, address, SubAddress as string ?? "");
			doc.Links.Add(h);
			return h;
		}
	}

	public class Hyperlink
	{
		Document doc;
		XElement el;
		internal Hyperlink(Document doc, XElement el, string address, string sub) { this.doc = doc; this.el = el; Address = address; AddressOld = address; SubAddress = sub; ScreenTip = (string)el.Attribute(Ns.W + "tooltip") ?? ""; }
		public string Address { get; set; }
		public string AddressOld { get; private set; }
		public string SubAddress { get; set; }
		public string ScreenTip { get; set; }
		public string EmailSubject { get; set; } = "";
		public string Target { get; set; } = "";
		/// <summary>
		/// The setter does nothing, so the linked text does not change; in Word, setting
		/// TextToDisplay replaces the hyperlink's visible text.
		/// </summary>
		public string TextToDisplay { get { return string.Concat(el.Descendants(Ns.W + "t").Select(t => t.Value)); } set { } }

		public Range Range
		{
			get
			{
				List<Story.Item> items = doc.Main.Walk().Where(i => i.El.Ancestors().Contains(el)).ToList();
				if (items.Count == 0) throw new COMException("The object has been deleted.");
				return new Range(doc.Main, items[0].Start, items.Last().Start + items.Last().Length);
			}
		}

		/// <summary>
		/// This always throws; in Word, Shape returns the shape when the hyperlink is attached to
		/// one.
		/// </summary>
		public Shape Shape { get { throw new COMException("This hyperlink is not on a shape."); } }
	}
}
