// Stand-in for PowerPoint (Microsoft.Office.Interop.PowerPoint); PowerPoint can't run here, see README.md.
// The application, its web options, and presentations loaded from and saved to .pptx files.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Microsoft.Office.Core;

namespace Microsoft.Office.Interop.PowerPoint
{
	public enum PpAlertLevel { ppAlertsNone = 1, ppAlertsAll = 2 }
	public enum PpWindowState { ppWindowNormal = 1, ppWindowMinimized = 2, ppWindowMaximized = 3 }
	public enum PpHTMLVersion { ppHTMLv3 = 1, ppHTMLv4 = 2, ppHTMLDual = 3, ppHTMLAutodetect = 4 }
	public enum PpSaveAsFileType { ppSaveAsPresentation = 1, ppSaveAsHTML = 12, ppSaveAsOpenXMLPresentation = 24 }
	public enum PpSlideLayout { ppLayoutBlank = 12 }

	public class Application
	{
		DefaultWebOptions webOptions = new DefaultWebOptions();
		Presentations presentations = new Presentations();

		/// <summary>
		/// These settings are only stored: the stub shows no window and raises no alerts, so none
		/// of them changes what it does.
		/// </summary>
		public MsoTriState ShowWindowsInTaskbar { get; set; }
		public PpAlertLevel DisplayAlerts { get; set; }
		public MsoFeatureInstall FeatureInstall { get; set; }
		public PpWindowState WindowState { get; set; } = PpWindowState.ppWindowNormal;
		public DefaultWebOptions DefaultWebOptions { get { return webOptions; } }
		public Presentations Presentations { get { return presentations; } }
		/// <summary>The stand-in plays PowerPoint 2007.</summary>
		public string Version { get { return "12"; } }

		/// <summary>
		/// Only closes the open presentations, and the object stays usable afterwards. PowerPoint's
		/// Quit ends the application itself.
		/// </summary>
		public void Quit()
		{
			foreach (Presentation p in presentations.Open_.ToList()) p.Close();
		}
	}

	public class ApplicationClass : Application { }

	public class DefaultWebOptions
	{
		internal DefaultWebOptions() { }
		public MsoTriState ResizeGraphics { get; set; }
		public MsoTriState ShowSlideAnimation { get; set; }
		public MsoTriState IncludeNavigation { get; set; }
		public PpHTMLVersion HTMLVersion { get; set; }
		public MsoTriState AllowPNG { get; set; }
		public MsoTriState RelyOnVML { get; set; }
		public MsoTriState SaveNewWebPagesAsWebArchives { get; set; }
		public MsoTargetBrowser TargetBrowser { get; set; }
		public MsoTriState OrganizeInFolder { get; set; }
		public MsoTriState UseLongFileNames { get; set; }
		public MsoTriState UpdateLinksOnSave { get; set; }
		public MsoTriState CheckIfOfficeIsHTMLEditor { get; set; }
		public MsoScreenSize ScreenSize { get; set; }
		public MsoEncoding Encoding { get; set; }
	}

	public class Presentations
	{
		internal List<Presentation> Open_ = new List<Presentation>();
		internal Presentations() { }

		/// <summary>
		/// Untitled and WithWindow are ignored, and the file is read straight into a package.
		/// PowerPoint opens an untitled copy when Untitled is true and shows a window when
		/// WithWindow is true.
		/// </summary>
		public Presentation Open(string FileName, MsoTriState ReadOnly, MsoTriState Untitled, MsoTriState WithWindow)
		{
			Presentation p = new Presentation(this, FileName, ReadOnly);
			Open_.Add(p);
			return p;
		}
	}

	public class Presentation
	{
		internal Package Pkg;
		internal string Part;
		internal string Path_;
		readonly Presentations owner;
		readonly MsoTriState readOnly;
		internal Slides slides;
		Designs designs;
		Master notesMaster, handoutMaster;
		Tags tags;
		/// <summary>Set by Shape.SetShapesDefaultProperties, taken by new shapes.</summary>
		internal XElement[] DefaultFormat;

		internal Presentation(Presentations owner, string path, MsoTriState readOnly)
		{
			this.owner = owner;
			this.readOnly = readOnly;
			Path_ = path;
			Pkg = new Package(path);
			Part = Pkg.TargetOfType("", "officeDocument");
			slides = new Slides(this);
			designs = new Designs(this);
			notesMaster = new Master(this, MasterPart("notesMasterIdLst", "notesMasterId"), null);
			handoutMaster = new Master(this, MasterPart("handoutMasterIdLst", "handoutMasterId"), null);
			tags = new Tags(this, Part, create => Root.Element(Package.P + "custDataLst") ?? (create ? TagsHolder() : null));
		}

		internal XElement Root { get { return Pkg.Xml(Part).Root; } }

		string MasterPart(string list, string item)
		{
			XElement id = Root.Elements(Package.P + list).Elements(Package.P + item).FirstOrDefault();
			return id == null ? null : Pkg.Target(Part, (string)id.Attribute(Package.R + "id"));
		}

		XElement TagsHolder()
		{
			XElement cd = new XElement(Package.P + "custDataLst");
			XElement after = Root.Elements().LastOrDefault(e => Array.IndexOf(new[] { "sldMasterIdLst", "notesMasterIdLst", "handoutMasterIdLst",
				"sldIdLst", "sldSz", "notesSz", "smartTags", "embeddedFontLst", "custShowLst", "photoAlbum" }, e.Name.LocalName) >= 0);
			if (after != null) after.AddAfterSelf(cd); else Root.AddFirst(cd);
			return cd;
		}

		public string Name { get { return System.IO.Path.GetFileName(Path_.Replace('\\', '/')); } }
		public MsoTriState ReadOnly { get { return readOnly; } }
		public Slides Slides { get { return slides; } }
		public Designs Designs { get { return designs; } }
		public Master NotesMaster { get { return notesMaster; } }
		public Master HandoutMaster { get { return handoutMaster; } }
		public Tags Tags { get { return tags; } }
		public Fonts Fonts { get { return new Fonts(Root.Elements(Package.P + "embeddedFontLst").Elements().Count()); } }
		public PageSetup PageSetup
		{
			get
			{
				XElement sz = Root.Element(Package.P + "sldSz");
				return new PageSetup { SlideWidth = Emu.Pt(sz, "cx"), SlideHeight = Emu.Pt(sz, "cy") };
			}
		}

		public void Save()
		{
			Pkg.Save(Path_);
		}

		/// <summary>Saves as a .pptx, or as the web page and its folder that the HTML parsers read.</summary>
		public void SaveAs(string FileName, PpSaveAsFileType FileFormat, MsoTriState EmbedTrueTypeFonts)
		{
			if (FileFormat == PpSaveAsFileType.ppSaveAsHTML)
				new HtmlWriter(this).Write(FileName);
			else
			{
				Pkg.Save(FileName);
				Path_ = FileName;
			}
		}

		public void Close()
		{
			owner.Open_.Remove(this);
			Pkg = null;
		}
	}

	public class Fonts
	{
		readonly int embedded;
		internal Fonts(int embedded) { this.embedded = embedded; }
		/// <summary>The stand-in lists the fonts the file embeds.</summary>
		public int Count { get { return embedded; } }
		/// <summary>
		/// The index is ignored and every font reports being embedded. PowerPoint returns the font
		/// at that position and raises an error for an index out of range.
		/// </summary>
		public Font Item(object index) { return new Font(); }
	}

	public class Font
	{
		internal Font() { }
		public MsoTriState Embedded { get { return MsoTriState.msoTrue; } }
	}

	public class PageSetup
	{
		internal PageSetup() { }
		public float SlideWidth { get; internal set; }
		public float SlideHeight { get; internal set; }
	}

	/// <summary>Lengths in a .pptx are EMUs, 12700 to the point.</summary>
	internal static class Emu
	{
		internal static float Pt(XElement e, string attr)
		{
			XAttribute a = e == null ? null : e.Attribute(attr);
			return a == null ? 0 : (float)(long.Parse(a.Value) / 12700.0);
		}
		internal static string Of(float pt) { return ((long)Math.Round(pt * 12700.0)).ToString(); }
	}
}
