// Stand-in for the Word object model (Microsoft.Office.Interop.Word): the application, its
// options, documents, windows, selection, dialogs and document properties, kept in memory.
// Word can't run here; see README.md.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Xml.Linq;
using Microsoft.Office.Core;

namespace Microsoft.Office.Interop.Word
{
	public class _Application
	{
		internal List<Document> Open = new List<Document>();
		internal Document Active;
		internal Pic Clipboard;
		internal Pic PickedUp;
		Selection selection;
		Dialogs dialogs;
		Options options = new Options();
		DefaultWebOptions webOptions = new DefaultWebOptions();

		public _Application()
		{
			selection = new Selection((Application)this);
			dialogs = new Dialogs((Application)this);
		}

		/// <summary>
		/// This is a fixed value; Word reports the version of its own installation.
		/// </summary>
		public string Version { get { return "12"; } }
		public bool Visible { get; set; }
		/// <summary>
		/// Visible, ScreenUpdating and DisplayAlerts only keep the value set here and change
		/// nothing, whereas Word shows or hides its window, stops redrawing or stops showing
		/// alerts.
		/// </summary>
		public bool ScreenUpdating { get; set; }
		public WdAlertLevel DisplayAlerts { get; set; }
		public Options Options { get { return options; } }
		public DefaultWebOptions DefaultWebOptions() { return webOptions; }
		public float PointsToCentimeters(float points) { return points * 2.54f / 72f; }
		public Documents Documents { get { return new Documents((Application)this); } }
		public Selection Selection { get { return selection; } }
		public Dialogs Dialogs { get { return dialogs; } }

		public Document ActiveDocument
		{
			get
			{
				if (Active == null) throw new COMException("This command is not available because no document is open.");
				return Active;
			}
		}

		public void Quit(ref object SaveChanges, ref object OriginalFormat, ref object RouteDocument)
		{
			foreach (Document d in Open.ToList()) d.Close(ref SaveChanges, ref OriginalFormat, ref RouteDocument);
		}
	}

	public class Application : _Application { }

	public class ApplicationClass : Application { }

	public class Options
	{
		public bool AllowFastSave { get; set; }
		public bool BackgroundSave { get; set; }
		public bool CheckGrammarAsYouType { get; set; }
		public bool CheckGrammarWithSpelling { get; set; }
		public bool CheckSpellingAsYouType { get; set; }
		public bool ConfirmConversions { get; set; }
		public WdMeasurementUnits MeasurementUnit { get; set; }
		public bool Pagination { get; set; }
		public bool ShowFormatError { get; set; }
	}

	public class DefaultWebOptions
	{
		public bool AllowPNG { get; set; }
		public WdBrowserLevel BrowserLevel { get; set; }
		public bool CheckIfOfficeIsHTMLEditor { get; set; }
		public bool CheckIfWordIsDefaultHTMLEditor { get; set; }
		public bool OptimizeForBrowser { get; set; }
		public bool OrganizeInFolder { get; set; }
		public int PixelsPerInch { get; set; }
		public bool RelyOnCSS { get; set; }
		public bool RelyOnVML { get; set; }
		public bool SaveNewWebPagesAsWebArchives { get; set; }
		public MsoScreenSize ScreenSize { get; set; }
		public MsoTargetBrowser TargetBrowser { get; set; }
		public bool UpdateLinksOnSave { get; set; }
		public bool UseLongFileNames { get; set; }
	}

	public class Documents
	{
		Application app;
		internal Documents(Application app) { this.app = app; }

		public Document Open(ref object FileName, ref object ConfirmConversions, ref object ReadOnly, ref object AddToRecentFiles,
			ref object PasswordDocument, ref object PasswordTemplate, ref object Revert, ref object WritePasswordDocument,
			ref object WritePasswordTemplate, ref object Format, ref object Encoding, ref object Visible, ref object OpenAndRepair,
			ref object DocumentDirection, ref object NoEncodingDialog)
		{
			string path = Ns.Path((string)FileName);
			Package pkg;
			try
			{
				// Passwords, Format, Encoding, Revert and the other options are ignored here; Word
				// applies them when it opens the file.
				pkg = Package.Load(path);
			}
			catch (Exception ex)
			{
				throw new COMException("Word experienced an error trying to open the file. " + ex.Message);
			}
			Document doc = new Document(app, pkg, path, ReadOnly is bool && (bool)ReadOnly);
			app.Open.Add(doc);
			app.Active = doc;
			return doc;
		}

		public Document Add(ref object Template, ref object NewTemplate, ref object DocumentType, ref object Visible)
		{
			// Template is ignored here and the new document always starts blank, whereas Word
			// bases the new document on the template named, or on the Normal template when none is
			// given.
			Document doc = new Document(app, Package.Blank(), null, false);
			app.Open.Add(doc);
			if (app.Active == null || !(Visible is bool) || (bool)Visible) app.Active = doc;
			return doc;
		}

	}

	public class Document
	{
		internal Application App;
		internal Package Pkg;
		internal string FilePath;
		internal Story Main;
		internal List<Story> HeaderFooters = new List<Story>();
		internal Dictionary<XElement, Pic> Pics = new Dictionary<XElement, Pic>();
		internal List<Hyperlink> Links = new List<Hyperlink>();
		internal bool Compatibility;
		bool readOnly;
		bool trackRevisions;
		WdProtectionType protection = WdProtectionType.wdNoProtection;
		DocumentProperties props;
		Window window;
		static int untitled;
		string untitledName;

		internal Document(Application app, Package pkg, string path, bool readOnly)
		{
			App = app;
			Pkg = pkg;
			FilePath = path;
			this.readOnly = readOnly || (path != null && (File.GetAttributes(path) & FileAttributes.ReadOnly) != 0);
			if (path == null) untitledName = "Document" + (++untitled);
			Compatibility = path != null && Path.GetExtension(path).ToLowerInvariant() == ".doc";
			window = new Window(this);
			XDocument main = pkg.Xml(pkg.MainPart);
			Main = new Story { Doc = this, PartName = pkg.MainPart, Xml = main, Root = main.Root.Element(Ns.W + "body") };
			XElement sect = Main.Root.Element(Ns.W + "sectPr");
			XDocument rels = pkg.Rels(pkg.MainPart);
			if (sect != null)
			{
				foreach (XElement refEl in sect.Elements().Where(e => e.Name == Ns.W + "headerReference" || e.Name == Ns.W + "footerReference"))
				{
					XElement rel = rels.Root.Elements().FirstOrDefault(x => (string)x.Attribute("Id") == (string)refEl.Attribute(Ns.R + "id"));
					if (rel == null) continue;
					string part = Package.Resolve(pkg.MainPart, (string)rel.Attribute("Target"));
					XDocument x = pkg.Xml(part);
					if (x == null) continue;
					string type = (string)refEl.Attribute(Ns.W + "type");
					WdHeaderFooterIndex idx = type == "first" ? WdHeaderFooterIndex.wdHeaderFooterFirstPage : type == "even" ? WdHeaderFooterIndex.wdHeaderFooterEvenPages : WdHeaderFooterIndex.wdHeaderFooterPrimary;
					HeaderFooters.Add(new Story { Doc = this, PartName = part, Xml = x, Root = x.Root, Index = idx, IsHeader = refEl.Name.LocalName == "headerReference" });
				}
			}
			foreach (XElement h in Main.Root.Descendants(Ns.W + "hyperlink"))
			{
				XElement rel = rels.Root.Elements().FirstOrDefault(x => (string)x.Attribute("Id") == (string)h.Attribute(Ns.R + "id"));
				Links.Add(new Hyperlink(this, h, rel == null ? "" : (string)rel.Attribute("Target"), (string)h.Attribute(Ns.W + "anchor") ?? ""));
			}
			XDocument settings = pkg.Xml("word/settings.xml");
			if (settings != null)
			{
				trackRevisions = settings.Root.Element(Ns.W + "trackRevisions") != null;
				XElement prot = settings.Root.Element(Ns.W + "documentProtection");
				string enforce = (string)prot?.Attribute(Ns.W + "enforcement");
				if (enforce == "1" || enforce == "true" || enforce == "on")
				{
					switch ((string)prot.Attribute(Ns.W + "edit"))
					{
						case "forms": protection = WdProtectionType.wdAllowOnlyFormFields; break;
						case "comments": protection = WdProtectionType.wdAllowOnlyComments; break;
						case "readOnly": protection = WdProtectionType.wdAllowOnlyReading; break;
						case "trackedChanges": protection = WdProtectionType.wdAllowOnlyRevisions; break;
					}
				}
			}
			props = new DocumentProperties(pkg.Xml("docProps/custom.xml"));
		}

		internal IEnumerable<Story> Stories { get { yield return Main; foreach (Story s in HeaderFooters) yield return s; } }

		internal Pic PicFor(Story story, XElement drawing)
		{
			Pic p;
			if (!Pics.TryGetValue(drawing, out p))
			{
				p = new Pic { Doc = this, Story = story, Drawing = drawing };
				p.Read(drawing, Pkg, story.PartName);
				Pics[drawing] = p;
			}
			return p;
		}

		internal int NextId()
		{
			int max = 0;
			foreach (Story s in Stories)
				foreach (XElement d in s.Root.Descendants(Ns.WP + "docPr")) { int i; if (int.TryParse((string)d.Attribute("id"), out i) && i > max) max = i; }
			foreach (Pic p in Pics.Values) if (p.Id > max) max = p.Id;
			return max + 1;
		}

		/// <summary>Puts a picture into a story: inline at the position, or anchored to the
		/// paragraph there.</summary>
		internal Pic Place(Pic p, Story story, int pos)
		{
			p.Doc = this;
			p.Story = story;
			p.Id = NextId();
			if (p.Name == "") p.Name = "Picture " + p.Id;
			p.Drawing = new XElement(Ns.W + "drawing", new XElement(Ns.WP + (p.Inline ? "inline" : "anchor")));
			story.InsertRun(pos, p.Drawing, !p.Inline);
			Pics[p.Drawing] = p;
			return p;
		}

		internal void Remove(Pic p)
		{
			XElement run = p.Drawing.Parent;
			if (run != null && run.Name == Ns.W + "r" && run.Elements().All(e => e == p.Drawing || e.Name == Ns.W + "rPr")) run.Remove();
			else p.Drawing.Remove();
			p.Deleted = true;
		}

		public Application Application { get { return App; } }
		public Window ActiveWindow { get { return window; } }
		public string Name { get { return FilePath == null ? untitledName : Path.GetFileName(FilePath); } }
		public string FullName { get { return FilePath ?? untitledName; } }
		public bool ReadOnly { get { return readOnly; } }
		public WdProtectionType ProtectionType { get { return protection; } }
		public bool TrackRevisions { get { return trackRevisions; } set { trackRevisions = value; } }
		public object CustomDocumentProperties { get { return props; } }
		public Shapes Shapes { get { return new Shapes(this, Main); } }
		public InlineShapes InlineShapes { get { return new InlineShapes(Main, 0, int.MaxValue); } }
		public Range Content { get { return new Range(Main, 0, Main.Length); } }
		public Characters Characters { get { return new Characters(Main); } }
		public Sections Sections { get { return new Sections(this); } }
		public Hyperlinks Hyperlinks { get { return new Hyperlinks(this); } }
		public PageSetup PageSetup { get { return new PageSetup(Main.Root.Element(Ns.W + "sectPr")); } }
		public Shape Background { get { return new Shape(new Pic { Doc = this, Story = Main, Fill = new FillFormat { Type = MsoFillType.msoFillSolid, Visible = MsoTriState.msoFalse } }); } }

		public Range Range(ref object Start, ref object End)
		{
			int s = Start is int ? (int)Start : 0;
			int e = End is int ? (int)End : Main.Length;
			return new Range(Main, s, e);
		}

		public void Activate() { App.Active = this; }
		public void Select() { App.Selection.Set(this, Content); }
		/// <summary>
		/// Repaginate and UndoClear do nothing here, and Undo never reverts anything and always
		/// returns false, whereas Word's Undo reverts the last actions and returns true when it
		/// succeeds.
		/// </summary>
		public void Repaginate() { }
		public void UndoClear() { }
		public bool Undo(ref object Times) { return false; }
		public void Convert() { Compatibility = false; }

		public void Save()
		{
			// A document that was never saved makes Save throw here, whereas Word shows its Save
			// As dialog for it.
			if (FilePath == null) throw new COMException("The document has no file name.");
			WriteDocx(FilePath);
		}

		public void SaveAs(ref object FileName, ref object FileFormat, ref object LockComments, ref object Password,
			ref object AddToRecentFiles, ref object WritePassword, ref object ReadOnlyRecommended, ref object EmbedTrueTypeFonts,
			ref object SaveNativePictureFormat, ref object SaveFormsData, ref object SaveAsAOCELetter, ref object Encoding,
			ref object InsertLineBreaks, ref object AllowSubstitutions, ref object LineEnding, ref object AddBiDiMarks)
		{
			string path = Ns.Path((string)FileName);
			if (FileFormat is WdSaveFormat && (WdSaveFormat)FileFormat == WdSaveFormat.wdFormatHTML)
			{
				HtmlWriter.Write(this, path);
				return;
			}
			// Any format but HTML is written here as a .docx package, even for wdFormatDocument or
			// a .doc name, where Word writes its binary format. Passwords, embedding and the other
			// options are ignored.
			WriteDocx(path);
			FilePath = path;
			Compatibility = Path.GetExtension(path).ToLowerInvariant() == ".doc" && (!(FileFormat is WdSaveFormat) || (WdSaveFormat)FileFormat == WdSaveFormat.wdFormatDocument);
		}

		public void Close(ref object SaveChanges, ref object OriginalFormat, ref object RouteDocument)
		{
			// A missing SaveChanges or wdPromptToSaveChanges closes the document here without
			// saving, whereas Word asks the user whether to save.
			bool save = (SaveChanges is bool && (bool)SaveChanges) || (SaveChanges is WdSaveOptions && (WdSaveOptions)SaveChanges == WdSaveOptions.wdSaveChanges);
			if (save) Save();
			App.Open.Remove(this);
			if (App.Active == this) App.Active = App.Open.LastOrDefault();
		}

		/// <summary>Writes the document as a .docx: every picture as it is now, with its own media
		/// part; media no part refers to any more is dropped.</summary>
		internal void WriteDocx(string path)
		{
			int media = 0;
			foreach (Story story in Stories)
			{
				XDocument rels = Pkg.Rels(story.PartName);
				foreach (Pic p in Pics.Values.Where(x => x.Story == story && !x.Deleted && x.Drawing.Parent != null).ToList())
				{
					if (p.Children != null)
					{
						foreach (Pic c in p.Children) p.Drawing.Parent.AddBeforeSelf(new XElement(Ns.W + "r", c.Write(Pkg, rels, story.PartName, ref media)));
						Remove(p);
						p.Deleted = false;
					}
					else if (p.IsPicture)
					{
						XElement d = p.Write(Pkg, rels, story.PartName, ref media);
						p.Drawing.RemoveNodes();
						p.Drawing.Add(d.Elements());
					}
				}
				HashSet<string> used = new HashSet<string>(story.Xml.Descendants().SelectMany(e => e.Attributes()).Where(a => a.Name.Namespace == Ns.R).Select(a => a.Value));
				foreach (XElement rel in rels.Root.Elements().Where(x => (string)x.Attribute("Type") == Ns.ImageRel && !used.Contains((string)x.Attribute("Id"))).ToList()) rel.Remove();
				foreach (XNamespace ns in new[] { Ns.WP, Ns.A, Ns.PIC, Ns.R })
					if (!story.Xml.Root.Attributes().Any(a => a.IsNamespaceDeclaration && a.Value == ns.NamespaceName))
						story.Xml.Root.Add(new XAttribute(XNamespace.Xmlns + (ns == Ns.WP ? "wp" : ns == Ns.A ? "a" : ns == Ns.PIC ? "pic" : "r"), ns.NamespaceName));
				Pkg.Put(story.PartName, story.Xml);
				Pkg.Put(Package.RelsOf(story.PartName), rels);
			}
			HashSet<string> targets = new HashSet<string>();
			foreach (string relPart in Pkg.Parts.Keys.Where(k => k.EndsWith(".rels")).ToList())
			{
				string owner = relPart.Replace("_rels/", "").Substring(0, relPart.Replace("_rels/", "").Length - 5);
				foreach (XElement rel in Pkg.Xml(relPart).Root.Elements())
					if ((string)rel.Attribute("TargetMode") != "External") targets.Add(Package.Resolve(owner, (string)rel.Attribute("Target")));
			}
			foreach (string part in Pkg.Parts.Keys.Where(k => k.StartsWith("word/media/") && !targets.Contains(k)).ToList()) Pkg.Parts.Remove(part);
			XDocument settings = Pkg.Xml("word/settings.xml");
			if (settings != null && !trackRevisions && settings.Root.Element(Ns.W + "trackRevisions") != null)
			{
				settings.Root.Element(Ns.W + "trackRevisions").Remove();
				Pkg.Put("word/settings.xml", settings);
			}
			if (props.Count > 0)
			{
				Pkg.Put("docProps/custom.xml", props.ToXml());
				XDocument rootRels = Pkg.Rels("");
				if (!rootRels.Root.Elements().Any(x => (string)x.Attribute("Type") == Ns.CustomRel))
				{
					Pkg.AddRel(rootRels, Ns.CustomRel, "docProps/custom.xml", false);
					Pkg.Put("_rels/.rels", rootRels);
				}
				Pkg.EnsureOverride("docProps/custom.xml", "application/vnd.openxmlformats-officedocument.custom-properties+xml");
			}
			Pkg.Save(path);
		}
	}

	public class Window
	{
		Document doc;
		View view;
		internal Window(Document doc) { this.doc = doc; view = new View(doc); }
		public View View { get { return view; } }
		public bool Visible { get; set; }
		public string Caption { get { return doc.Name + (doc.Compatibility ? " [Compatibility Mode]" : "") + " - Word"; } }
		public void Activate() { doc.App.Active = doc; }
	}

	public class View
	{
		Document doc;
		Zoom zoom = new Zoom();
		internal WdSeekView Seek = WdSeekView.wdSeekMainDocument;
		internal View(Document doc) { this.doc = doc; Type = WdViewType.wdPrintView; }
		public WdViewType Type { get; set; }
		public Zoom Zoom { get { return zoom; } }
		public bool ShowDrawings { get; set; }
		public bool ShowPicturePlaceHolders { get; set; }
		public WdSeekView SeekView { get { return Seek; } }

		/// <summary>Moves from the first-page pair to the primary one, and from the primary pair to
		/// the even-page one; throws when the next one doesn't exist.</summary>
		public void NextHeaderFooter()
		{
			bool header = Seek == WdSeekView.wdSeekPrimaryHeader || Seek == WdSeekView.wdSeekFirstPageHeader || Seek == WdSeekView.wdSeekEvenPagesHeader;
			WdHeaderFooterIndex next;
			if (Seek == WdSeekView.wdSeekFirstPageHeader || Seek == WdSeekView.wdSeekFirstPageFooter) next = WdHeaderFooterIndex.wdHeaderFooterPrimary;
			else if (Seek == WdSeekView.wdSeekPrimaryHeader || Seek == WdSeekView.wdSeekPrimaryFooter) next = WdHeaderFooterIndex.wdHeaderFooterEvenPages;
			else throw new COMException("The command is not available.");
			if (!doc.HeaderFooters.Any(s => s.Index == next && s.IsHeader == header)) throw new COMException("The command is not available.");
			Seek = SeekFor(next, header);
		}

		internal static WdSeekView SeekFor(WdHeaderFooterIndex idx, bool header)
		{
			if (idx == WdHeaderFooterIndex.wdHeaderFooterFirstPage) return header ? WdSeekView.wdSeekFirstPageHeader : WdSeekView.wdSeekFirstPageFooter;
			if (idx == WdHeaderFooterIndex.wdHeaderFooterEvenPages) return header ? WdSeekView.wdSeekEvenPagesHeader : WdSeekView.wdSeekEvenPagesFooter;
			return header ? WdSeekView.wdSeekPrimaryHeader : WdSeekView.wdSeekPrimaryFooter;
		}
	}

	public class Zoom
	{
		public int Percentage { get; set; } = 100;
	}

	/// <summary>The selection: a shape, an inline shape or a range of one document. Copy, Cut and
	/// Paste go through the application's own clipboard.</summary>
	public class Selection
	{
		Application app;
		internal Document Doc;
		internal object Item;
		internal Selection(Application app) { this.app = app; }

		internal void Set(Document doc, object item)
		{
			Doc = doc;
			Item = item;
			Range r = item as Range;
			if (r != null && !r.Story.IsMain) doc.ActiveWindow.View.Seek = View.SeekFor(r.Story.Index, r.Story.IsHeader);
			else if (r != null) doc.ActiveWindow.View.Seek = WdSeekView.wdSeekMainDocument;
		}

		Pic Selected
		{
			get
			{
				if (Item is Shape) return ((Shape)Item).P;
				if (Item is InlineShape) return ((InlineShape)Item).P;
				Range r = Item as Range;
				if (r != null)
				{
					List<Pic> pics = r.Story.InlinePics(r.Start, Math.Max(r.End, r.Start + 1));
					if (pics.Count > 0) return pics[0];
				}
				return null;
			}
		}

		public void Copy()
		{
			Pic p = Selected;
			// Only a picture can be copied here, and a text selection with no picture in it
			// throws, whereas Word copies any selection, text included.
			if (p == null) throw new COMException("This method or property is not available because no text is selected.");
			p.Check();
			app.Clipboard = p.Clone();
		}

		public void Cut()
		{
			Pic p = Selected;
			Copy();
			int pos = p.Story.Walk().First(i => i.El == p.Drawing).Start;
			p.Doc.Remove(p);
			Set(p.Doc, new Range(p.Story, pos, pos));
		}

		public void Paste()
		{
			if (Doc == null) throw new COMException("This command is not available.");
			Range r = Item as Range;
			Pic at = Selected;
			Story story = r != null ? r.Story : at.Story;
			int pos = r != null ? r.Start : at.Story.Walk().First(i => i.El == at.Drawing).Start;
			Range target = new Range(story, pos, pos);
			object pasted = target.PasteAt();
			Set(Doc, pasted);
		}

		public ShapeRange ShapeRange
		{
			get
			{
				List<Pic> pics = new List<Pic>();
				if (Item is Shape) pics.Add(((Shape)Item).P);
				else if (Item is Range) pics.AddRange(((Range)Item).Story.AnchorPics(((Range)Item).Start, ((Range)Item).End));
				return new ShapeRange(pics);
			}
		}
	}

	public class Dialogs
	{
		Application app;
		internal Dialogs(Application app) { this.app = app; }
		/// <summary>The dialog comes with its fields read from the selected picture, as Word opens it.</summary>
		public Dialog Item(WdWordDialog Index)
		{
			Dialog d = new Dialog(app, Index);
			if (app.Selection.Item is Shape || app.Selection.Item is InlineShape) d.Update();
			return d;
		}
		[IndexerName("_Default")]
		public Dialog this[WdWordDialog Index] { get { return Item(Index); } }
	}

	/// <summary>The Format Picture and Format Drawing Object dialogs. Their fields are read and set
	/// late-bound, as text with units ("10%", "12 pt"); Update reads them from the selected
	/// picture and Execute writes them back to it.</summary>
	public class Dialog
	{
		Application app;
		WdWordDialog kind;
		internal Dialog(Application app, WdWordDialog kind) { this.app = app; this.kind = kind; }

		public object ScaleX { get; set; }
		public object ScaleY { get; set; }
		public object CropTop { get; set; }
		public object CropBottom { get; set; }
		public object CropLeft { get; set; }
		public object CropRight { get; set; }
		public object Wrap { get; set; }
		public object WrapSide { get; set; }
		public object TopDistanceFromText { get; set; }
		public object BottomDistanceFromText { get; set; }
		public object LeftDistanceFromText { get; set; }
		public object RightDistanceFromText { get; set; }

		Pic Target
		{
			get
			{
				Selection s = app.Selection;
				Pic p = s.Item is Shape ? ((Shape)s.Item).P : s.Item is InlineShape ? ((InlineShape)s.Item).P : null;
				if (p == null) throw new COMException("The dialog is not available for this selection.");
				p.Check();
				return p;
			}
		}

		static string Pt(float v) { return Ns.F(v) + " pt"; }

		static float Num(object v)
		{
			string s = Convert.ToString(v, System.Globalization.CultureInfo.InvariantCulture).Replace("%", "").Replace("pt", "").Trim();
			return float.Parse(s, System.Globalization.CultureInfo.InvariantCulture);
		}

		public void Update()
		{
			Pic p = Target;
			ScaleX = Ns.F(p.NativeW > 0 ? p.W / p.NativeW * 100f : 100f) + "%";
			ScaleY = Ns.F(p.NativeH > 0 ? p.H / p.NativeH * 100f : 100f) + "%";
			CropTop = Pt(p.CropT); CropBottom = Pt(p.CropB); CropLeft = Pt(p.CropL); CropRight = Pt(p.CropR);
			Wrap = p.Inline ? 0 : p.Wrap == WdWrapType.wdWrapNone ? (p.Behind ? 5 : 6) : (int)p.Wrap;
			WrapSide = (int)p.Side;
			TopDistanceFromText = Pt(p.DistT); BottomDistanceFromText = Pt(p.DistB);
			LeftDistanceFromText = Pt(p.DistL); RightDistanceFromText = Pt(p.DistR);
		}

		public int Execute()
		{
			Pic p = Target;
			if (ScaleX != null) p.W = p.NativeW * Num(ScaleX) / 100f;
			if (ScaleY != null) p.H = p.NativeH * Num(ScaleY) / 100f;
			if (CropTop != null) p.CropT = Num(CropTop);
			if (CropBottom != null) p.CropB = Num(CropBottom);
			if (CropLeft != null) p.CropL = Num(CropLeft);
			if (CropRight != null) p.CropR = Num(CropRight);
			if (TopDistanceFromText != null) p.DistT = Num(TopDistanceFromText);
			if (BottomDistanceFromText != null) p.DistB = Num(BottomDistanceFromText);
			if (LeftDistanceFromText != null) p.DistL = Num(LeftDistanceFromText);
			if (RightDistanceFromText != null) p.DistR = Num(RightDistanceFromText);
			if (WrapSide != null) p.Side = (WdWrapSideType)Convert.ToInt32(WrapSide);
			if (Wrap != null && !p.Inline)
			{
				int w = Convert.ToInt32(Wrap);
				if (w == 5 || w == 6) { p.Wrap = WdWrapType.wdWrapNone; p.Behind = w == 5; }
				else p.Wrap = (WdWrapType)w;
			}
			return -1;
		}
	}

	/// <summary>The custom document properties, read late-bound: Item(name) throws for a name
	/// that isn't there.</summary>
	public class DocumentProperties
	{
		List<DocumentProperty> list = new List<DocumentProperty>();

		internal DocumentProperties(XDocument xml)
		{
			if (xml == null) return;
			foreach (XElement p in xml.Root.Elements(Ns.CP + "property"))
			{
				XElement v = p.Elements().FirstOrDefault();
				MsoDocProperties type = v == null ? MsoDocProperties.msoPropertyTypeString : v.Name.LocalName == "bool" ? MsoDocProperties.msoPropertyTypeBoolean
					: v.Name.LocalName == "filetime" ? MsoDocProperties.msoPropertyTypeDate : v.Name.LocalName == "r8" ? MsoDocProperties.msoPropertyTypeFloat
					: v.Name.LocalName == "i4" ? MsoDocProperties.msoPropertyTypeNumber : MsoDocProperties.msoPropertyTypeString;
				list.Add(new DocumentProperty { Name = (string)p.Attribute("name"), Type = type, Value = v == null ? "" : v.Value });
			}
		}

		internal int Count { get { return list.Count; } }

		[IndexerName("Item")]
		public DocumentProperty this[object Index]
		{
			get
			{
				DocumentProperty p = Index is int ? ((int)Index >= 1 && (int)Index <= list.Count ? list[(int)Index - 1] : null) : list.FirstOrDefault(x => x.Name == (string)Index);
				if (p == null) throw new ArgumentException("Invalid procedure call or argument: " + Index);
				return p;
			}
		}

		public DocumentProperty Add(string Name, bool LinkToContent, object Type, object Value)
		{
			if (list.Any(x => x.Name == Name)) throw new ArgumentException("A property with this name already exists: " + Name);
			DocumentProperty p = new DocumentProperty { Name = Name, Type = Type is MsoDocProperties ? (MsoDocProperties)Type : MsoDocProperties.msoPropertyTypeString, Value = Value };
			list.Add(p);
			return p;
		}

		internal XDocument ToXml()
		{
			XElement root = new XElement(Ns.CP + "Properties", new XAttribute(XNamespace.Xmlns + "vt", Ns.VT.NamespaceName));
			int pid = 2;
			foreach (DocumentProperty p in list)
			{
				string t = p.Type == MsoDocProperties.msoPropertyTypeBoolean ? "bool" : p.Type == MsoDocProperties.msoPropertyTypeNumber ? "i4" : p.Type == MsoDocProperties.msoPropertyTypeFloat ? "r8" : p.Type == MsoDocProperties.msoPropertyTypeDate ? "filetime" : "lpwstr";
				root.Add(new XElement(Ns.CP + "property", new XAttribute("fmtid", "{D5CDD505-2E9C-101B-9397-08002B2CF9AE}"), new XAttribute("pid", pid++), new XAttribute("name", p.Name),
					new XElement(Ns.VT + t, Convert.ToString(p.Value, System.Globalization.CultureInfo.InvariantCulture))));
			}
			return new XDocument(root);
		}
	}

	public class DocumentProperty
	{
		/// <summary>
		/// Name and Type are not public here, though Office's DocumentProperty exposes both.
		/// </summary>
		internal string Name;
		internal MsoDocProperties Type;
		public object Value { get; set; }
	}
}
