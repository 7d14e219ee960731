/*
 * Builds small presentation packages by hand with ZipArchive, runs them through PPTCompManager,
 * and checks the result object against the files on disk. MakePresentation writes the package
 * parts and embeds noisy, high-quality JPEGs from Photo, and Compress runs the library with fixed
 * settings. Pictures and Shown reopen a package and follow a slide's blip reference through the
 * slide's relationships to its image entry. That lets a test compare picture frames and image
 * sizes before and after. Each test works in its own temp folder from NewFolder.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Xml.Linq;
using JaltaTia.CommonLibrary;
using JaltaTia.PPTCompLibrary;
using Xunit;
using Xunit.Abstractions;

namespace JaltaTia.Tests
{
	public class PowerPointTests
	{
		/// <summary>
		/// Supplied by xUnit for each test; the first test writes the before and after sizes to it.
		/// </summary>
		readonly ITestOutputHelper log;
		public PowerPointTests(ITestOutputHelper log) { this.log = log; }

		/// <summary>
		/// Shared prefix of the Open XML schema URIs; P and A are the presentation and drawing
		/// namespaces used by the queries below.
		/// </summary>
		const string O = "http://schemas.openxmlformats.org/";
		static readonly XNamespace P = O + "presentationml/2006/main", A = O + "drawingml/2006/main";
		/// <summary>
		/// Declares the a, r and p prefixes on each generated root element, so the slide markup
		/// strings can use them.
		/// </summary>
		const string Ns = "xmlns:a=\"" + O + "drawingml/2006/main\" xmlns:r=\"" + O + "officeDocument/2006/relationships\" xmlns:p=\"" + O + "presentationml/2006/main\"";
		/// <summary>
		/// Group properties that every shape tree needs ahead of its shapes; the master, the layout
		/// and each slide start their spTree with it.
		/// </summary>
		const string Tree = "<p:nvGrpSpPr><p:cNvPr id=\"1\" name=\"\"/><p:cNvGrpSpPr/><p:nvPr/></p:nvGrpSpPr><p:grpSpPr/>";

		static string NewFolder()
		{
			// The GUID in "N" format is 32 hex digits without hyphens, so each call gets a new
			// folder name.
			string dir = Path.Combine(Path.GetTempPath(), "ppt" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(dir);
			return dir;
		}

		/// <summary>Compresses as the CML does, in a "PPTCompLib" temp folder named the Windows way.</summary>
		static PPTCompLibraryResultArgs Compress(string dir, string input, string output)
		{
			// Every call uses the same quality and level, so the second run in the first test
			// compresses at the level the first run used.
			CompConfig config = new CompConfig { CompressionQuality = 60, CompressionLevel = CompLevel.C_Normal, IsTrialVersion = false };
			return new PPTCompManager(config, false, dir + "\\PPTCompLib", false).CompressPresentation(input, output);
		}

		[Fact]
		public void CompressPresentationRecompressesThePicturesInPlace()
		{
			string dir = NewFolder();
			string input = Path.Combine(dir, "photos.pptx"), output = Path.Combine(dir, "photos_out.pptx");
			MakePresentation(input);

			PPTCompLibraryResultArgs result = Compress(dir, input, output);

			log.WriteLine("photos.pptx: " + result.OldFileLength + " bytes -> " + result.NewFileLength + " bytes (" + result.Reduction + "%)");
			Assert.Null(result.FatalException);
			Assert.False(result.IsOriginal);
			// The reported lengths must match the files actually on disk, and the output must be
			// under half the input.
			Assert.Equal(new FileInfo(input).Length, result.OldFileLength);
			Assert.Equal(new FileInfo(output).Length, result.NewFileLength);
			Assert.True(result.NewFileLength < result.OldFileLength / 2);
			string[] before = Pictures(input), after = Pictures(output);
			// Each entry from Pictures reads "frame|length". The frame part must be unchanged, so
			// the picture keeps its place and size, while the image length must drop below half.
			for (int i = 0; i < 2; i++)
			{
				Assert.Equal(before[i].Split('|')[0], after[i].Split('|')[0]);
				Assert.True(long.Parse(after[i].Split('|')[1]) < long.Parse(before[i].Split('|')[1]) / 2);
			}

			// A second run finds the output compressed at this level, and unchanged since.
			Assert.True(Compress(dir, output, Path.Combine(dir, "photos_again.pptx")).IsAlreadyCompressed);
		}

		/// <summary>An empty first slide, then a group whose only picture is a rectangle's fill.</summary>
		[Fact]
		public void CompressPresentationCompressesAGroupedPictureFill()
		{
			string dir = NewFolder();
			string input = Path.Combine(dir, "group.pptx"), output = Path.Combine(dir, "group_out.pptx");
			// {0} is the shape id and name number; {1} is an optional fill placed after the
			// geometry inside spPr.
			string frame = "<p:sp><p:nvSpPr><p:cNvPr id=\"{0}\" name=\"Frame {0}\"/><p:cNvSpPr/><p:nvPr/></p:nvSpPr><p:spPr>" + Box + "<a:prstGeom prst=\"rect\"><a:avLst/></a:prstGeom>{1}</p:spPr></p:sp>";
			// Slide 1 gets an empty string rather than null, so it keeps no picture. Slide 2 holds
			// a group whose child offset and extent equal its own, mapping child coordinates one
			// to one. Frame 6 is filled with the rId2 image and frame 7 has no fill.
			MakePresentation(input, "", "<p:grpSp><p:nvGrpSpPr><p:cNvPr id=\"5\" name=\"Group\"/><p:cNvGrpSpPr/><p:nvPr/></p:nvGrpSpPr><p:grpSpPr>" + Box.Replace("</a:xfrm>", "<a:chOff x=\"914400\" y=\"914400\"/><a:chExt cx=\"5486400\" cy=\"4114800\"/></a:xfrm>") + "</p:grpSpPr>"
				+ string.Format(frame, 6, "<a:blipFill><a:blip r:embed=\"rId2\"/><a:stretch><a:fillRect/></a:stretch></a:blipFill>") + string.Format(frame, 7, "") + "</p:grpSp>");

			PPTCompLibraryResultArgs result = Compress(dir, input, output);

			Assert.Null(result.FatalException);
			// Shown finds the only blip on slide 2, the group's fill, so this checks that the
			// image shrank to under half.
			Assert.True(Shown(output, 2) < Shown(input, 2) / 2);
		}

		/// <summary>A file that isn't a presentation comes back as it was, with the error.</summary>
		[Fact]
		public void CompressPresentationHandsBackAFileItCannotOpen()
		{
			string dir = NewFolder();
			string input = Path.Combine(dir, "notes.pptx"), output = Path.Combine(dir, "notes_out.pptx");
			// Plain text is not a zip package, so opening it fails.
			File.WriteAllText(input, "not a presentation");

			PPTCompLibraryResultArgs result = Compress(dir, input, output);

			Assert.NotNull(result.FatalException);
			Assert.True(result.IsOriginal);
			// The result points back at the input file, and the output file is never created.
			Assert.Equal(input, result.OutputFileName);
			Assert.Equal(result.OldFileLength, result.NewFileLength);
			Assert.False(File.Exists(output));
		}

		/// <summary>A photo-like JPEG: gradients and noise, saved at high quality.</summary>
		static byte[] Photo(int seed)
		{
			// The gradient's first colour varies with seed: red is 40 for slide 1 and 80 for slide
			// 2, so the two images differ.
			using (Bitmap bmp = new Bitmap(1600, 1200, PixelFormat.Format24bppRgb))
			{
				using (Graphics g = Graphics.FromImage(bmp))
				using (LinearGradientBrush b = new LinearGradientBrush(new Rectangle(0, 0, 1600, 1200), Color.FromArgb(seed * 40, 90, 200), Color.Orange, 35f))
					g.FillRectangle(b, 0, 0, 1600, 1200);
				// LockBits exposes the raw pixel rows; Stride times 1200 bytes covers every row,
				// here 4800 bytes per row since 1600 times 3 is already a multiple of four.
				BitmapData d = bmp.LockBits(new Rectangle(0, 0, 1600, 1200), ImageLockMode.ReadWrite, PixelFormat.Format24bppRgb);
				byte[] px = new byte[d.Stride * 1200];
				System.Runtime.InteropServices.Marshal.Copy(d.Scan0, px, 0, px.Length);
				Random r = new Random(seed);
				// Noise of -40 to 39 per byte, clamped to 0..255, makes the image hard to
				// compress. The quality 95 JPEG is therefore large, and recompression has room to
				// shrink it.
				for (int i = 0; i < px.Length; i++) px[i] = (byte)Math.Max(0, Math.Min(255, px[i] + r.Next(-40, 40)));
				System.Runtime.InteropServices.Marshal.Copy(px, 0, d.Scan0, px.Length);
				bmp.UnlockBits(d);
				EncoderParameters q = new EncoderParameters(1) { Param = { [0] = new EncoderParameter(Encoder.Quality, 95L) } };
				MemoryStream ms = new MemoryStream();
				bmp.Save(ms, ImageCodecInfo.GetImageEncoders().First(c => c.MimeType == "image/jpeg"), q);
				byte[] jpeg = ms.ToArray();
				// 96 dpi in the JFIF header, as a photo has (this encoder leaves the density unset).
				jpeg[13] = 1; jpeg[15] = jpeg[17] = 96; jpeg[14] = jpeg[16] = 0;
				return jpeg;
			}
		}

		static void Put(ZipArchive zip, string name, string text)
		{
			// Disposing the writer closes the entry stream, which must happen before the next
			// entry is created, since a zip archive in create mode allows one open entry at a
			// time.
			using (StreamWriter w = new StreamWriter(zip.CreateEntry(name).Open())) w.Write(text);
		}

		static string Rels(params string[] typeAndTarget)
		{
			// Takes type and target in pairs and numbers them rId1, rId2 and so on in order; an
			// odd count throws when the last target is read. For example, a slide's relationships
			// get the layout as rId1 and the image as rId2, which is what each picture embeds.
			string s = "<Relationships xmlns=\"" + O + "package/2006/relationships\">";
			for (int i = 0; i < typeAndTarget.Length; i += 2)
				s += "<Relationship Id=\"rId" + (i / 2 + 1) + "\" Type=\"" + O + "officeDocument/2006/relationships/" + typeAndTarget[i] + "\" Target=\"" + typeAndTarget[i + 1] + "\"/>";
			return s + "</Relationships>";
		}

		/// <summary>
		/// EMU at 914400 per inch: the offset 914400 is 1 inch, and the extent 5486400 by 4114800
		/// is 6 by 4.5 inches.
		/// </summary>
		const string Box = "<a:xfrm><a:off x=\"914400\" y=\"914400\"/><a:ext cx=\"5486400\" cy=\"4114800\"/></a:xfrm>";

		/// <summary>A .pptx of two slides, each by default showing one large photo at 1in,1in, 6in x 4.5in; its rId2 on either.</summary>
		internal static void MakePresentation(string path, string slide1 = null, string slide2 = null)
		{
			using (ZipArchive zip = new ZipArchive(File.Create(path), ZipArchiveMode.Create))
			{
				// Defaults cover rels, xml and jpeg parts; the loop adds an override for each of
				// the six main parts.
				string types = "<Types xmlns=\"" + O + "package/2006/content-types\"><Default Extension=\"rels\" ContentType=\"application/vnd.openxmlformats-package.relationships+xml\"/><Default Extension=\"xml\" ContentType=\"application/xml\"/><Default Extension=\"jpeg\" ContentType=\"image/jpeg\"/>";
				foreach (string[] o in new[] { new[] { "presentation", "presentationml.presentation.main" }, new[] { "slideMasters/slideMaster1", "presentationml.slideMaster" },
					new[] { "slideLayouts/slideLayout1", "presentationml.slideLayout" }, new[] { "theme/theme1", "theme" }, new[] { "slides/slide1", "presentationml.slide" }, new[] { "slides/slide2", "presentationml.slide" } })
					types += "<Override PartName=\"/ppt/" + o[0] + ".xml\" ContentType=\"application/vnd.openxmlformats-officedocument." + o[1] + "+xml\"/>";
				Put(zip, "[Content_Types].xml", types + "</Types>");
				Put(zip, "_rels/.rels", Rels("officeDocument", "ppt/presentation.xml"));
				// The master is rId1 and the slides are rId2 and rId3, matching the order passed
				// to Rels below; the slide size of 9144000 x 6858000 EMU is 10 x 7.5 inches.
				Put(zip, "ppt/presentation.xml", "<p:presentation " + Ns + "><p:sldMasterIdLst><p:sldMasterId id=\"2147483648\" r:id=\"rId1\"/></p:sldMasterIdLst><p:sldIdLst><p:sldId id=\"256\" r:id=\"rId2\"/><p:sldId id=\"257\" r:id=\"rId3\"/></p:sldIdLst><p:sldSz cx=\"9144000\" cy=\"6858000\"/><p:notesSz cx=\"6858000\" cy=\"9144000\"/></p:presentation>");
				Put(zip, "ppt/_rels/presentation.xml.rels", Rels("slideMaster", "slideMasters/slideMaster1.xml", "slide", "slides/slide1.xml", "slide", "slides/slide2.xml", "theme", "theme/theme1.xml"));
				// The master holds an empty shape tree, a colour map and its one layout link, rId1
				// in its own relationships.
				Put(zip, "ppt/slideMasters/slideMaster1.xml", "<p:sldMaster " + Ns + "><p:cSld><p:spTree>" + Tree + "</p:spTree></p:cSld><p:clrMap bg1=\"lt1\" tx1=\"dk1\" bg2=\"lt2\" tx2=\"dk2\" accent1=\"accent1\" accent2=\"accent2\" accent3=\"accent3\" accent4=\"accent4\" accent5=\"accent5\" accent6=\"accent6\" hlink=\"hlink\" folHlink=\"folHlink\"/><p:sldLayoutIdLst><p:sldLayoutId id=\"2147483649\" r:id=\"rId1\"/></p:sldLayoutIdLst></p:sldMaster>");
				Put(zip, "ppt/slideMasters/_rels/slideMaster1.xml.rels", Rels("slideLayout", "../slideLayouts/slideLayout1.xml", "theme", "../theme/theme1.xml"));
				Put(zip, "ppt/slideLayouts/slideLayout1.xml", "<p:sldLayout " + Ns + " type=\"blank\"><p:cSld name=\"Blank\"><p:spTree>" + Tree + "</p:spTree></p:cSld></p:sldLayout>");
				Put(zip, "ppt/slideLayouts/_rels/slideLayout1.xml.rels", Rels("slideMaster", "../slideMasters/slideMaster1.xml"));
				Put(zip, "ppt/theme/theme1.xml", "<a:theme xmlns:a=\"" + O + "drawingml/2006/main\" name=\"Office Theme\"/>");
				for (int i = 1; i <= 2; i++)
				{
					// A null slide argument gets the default picture, while an empty string leaves
					// the slide with only the tree header.
					Put(zip, "ppt/slides/slide" + i + ".xml", "<p:sld " + Ns + "><p:cSld><p:spTree>" + Tree + ((i == 1 ? slide1 : slide2) ?? "<p:pic><p:nvPicPr><p:cNvPr id=\"4\" name=\"Photo\" descr=\"photo " + i + "\"/><p:cNvPicPr><a:picLocks noChangeAspect=\"1\"/></p:cNvPicPr><p:nvPr/></p:nvPicPr>"
						+ "<p:blipFill><a:blip r:embed=\"rId2\"/><a:stretch><a:fillRect/></a:stretch></p:blipFill><p:spPr>" + Box + "<a:prstGeom prst=\"rect\"><a:avLst/></a:prstGeom></p:spPr></p:pic>") + "</p:spTree></p:cSld></p:sld>");
					// Every slide links image i as rId2, even when its markup shows no picture;
					// slide i's image comes from Photo(i).
					Put(zip, "ppt/slides/_rels/slide" + i + ".xml.rels", Rels("slideLayout", "../slideLayouts/slideLayout1.xml", "image", "../media/image" + i + ".jpeg"));
					using (Stream s = zip.CreateEntry("ppt/media/image" + i + ".jpeg").Open()) { byte[] b = Photo(i); s.Write(b, 0, b.Length); }
				}
			}
		}

		/// <summary>Each slide's picture: its frame, and the length of the image it shows.</summary>
		static string[] Pictures(string path)
		{
			// Single throws unless slides 1 and 2 each have exactly one pic with one xfrm, so this
			// suits only the default slides. The frame is serialised without formatting so its
			// text compares exactly.
			using (ZipArchive zip = ZipFile.OpenRead(path))
				return Enumerable.Range(1, 2).Select(i => XDocument.Load(zip.GetEntry("ppt/slides/slide" + i + ".xml").Open()).Descendants(P + "pic").Single()
					.Descendants(A + "xfrm").Single().ToString(SaveOptions.DisableFormatting) + "|" + Shown(path, i)).ToArray();
		}

		/// <summary>The length of the image that the slide's one picture or picture fill shows.</summary>
		static long Shown(string path, int slide)
		{
			using (ZipArchive zip = ZipFile.OpenRead(path))
			{
				// The embed attribute is matched by local name, so the r namespace need not be
				// spelled out; Single requires exactly one blip on the slide.
				string rId = (string)XDocument.Load(zip.GetEntry("ppt/slides/slide" + slide + ".xml").Open()).Descendants(A + "blip").Single().Attributes().Single(a => a.Name.LocalName == "embed");
				string target = (string)XDocument.Load(zip.GetEntry("ppt/slides/_rels/slide" + slide + ".xml.rels").Open()).Root.Elements().Single(r => (string)r.Attribute("Id") == rId).Attribute("Target");
				// Targets read "../media/imageN.jpeg". Dropping the first three characters and
				// prefixing "ppt/" gives the entry name, and Length is that entry's uncompressed
				// size.
				return zip.GetEntry("ppt/" + target.Substring(3)).Length;
			}
		}
	}
}
