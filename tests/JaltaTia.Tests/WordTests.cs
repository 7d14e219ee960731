/*
 * Builds documents with an inline photo, a floating photo and optional headers or footers, then
 * compresses them with WRDCompManager. The tests check sizes, layout and the already-compressed
 * mark. xUnit creates a new instance per test, so the constructor gives each test its own temp
 * folder and Dispose deletes it with everything inside. Pictures reads every drawing in the main
 * document part and resolves its blip through the document's relationships. A test can then
 * compare each picture's kind, extent and position before and after, and inspect the new image
 * bytes.
 */
using System;
using System.Drawing.Imaging;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Xml.Linq;
using JaltaTia.CommonLibrary;
using JaltaTia.WRDCompLibrary;
using Xunit;

namespace JaltaTia.Tests
{
	public class WordTests : IDisposable
	{
		static readonly XNamespace W = "http://schemas.openxmlformats.org/wordprocessingml/2006/main";
		static readonly XNamespace WP = "http://schemas.openxmlformats.org/drawingml/2006/wordprocessingDrawing";
		static readonly XNamespace A = "http://schemas.openxmlformats.org/drawingml/2006/main";
		static readonly XNamespace R = "http://schemas.openxmlformats.org/officeDocument/2006/relationships";
		private readonly string dir = Path.Combine(Path.GetTempPath(), "wrd-" + Guid.NewGuid().ToString("N"));

		public WordTests() { Directory.CreateDirectory(dir); }
		public void Dispose() { Directory.Delete(dir, true); }

		/// <summary>Runs the library as 001's CompFormatWRD does: a temp folder under the caller's.</summary>
		static WRDCompLibraryResultArgs Compress(string dir, string input, string output)
		{
			// Same quality and level on every call; IsTrialVersion keeps its default here.
			CompConfig config = new CompConfig { CompressionQuality = 60, CompressionLevel = CompLevel.C_Normal };
			WRDCompManager manager = new WRDCompManager(config, false, dir + "\\WRDCompLib", false);
			return manager.CompressDocument(input, output);
		}

		/// <summary>
		/// The size goes into both wp:extent and a:ext, so the displayed size and the graphic's own
		/// size agree. rel.Last() takes the id's last character, so "rId1" gives docPr id 1 and
		/// "rId2" gives id 2.
		/// </summary>
		static string Picture(string rel, string size) =>
			"<wp:extent " + size + "/><wp:docPr id=\"" + rel.Last() + "\" name=\"Photo " + rel + "\"/><a:graphic><a:graphicData uri=\"http://schemas.openxmlformats.org/drawingml/2006/picture\">"
			+ "<pic:pic><pic:nvPicPr><pic:cNvPr id=\"0\" name=\"\"/><pic:cNvPicPr/></pic:nvPicPr><pic:blipFill><a:blip r:embed=\"" + rel + "\"/><a:stretch><a:fillRect/></a:stretch></pic:blipFill>"
			+ "<pic:spPr><a:xfrm><a:off x=\"0\" y=\"0\"/><a:ext " + size + "/></a:xfrm><a:prstGeom prst=\"rect\"><a:avLst/></a:prstGeom></pic:spPr></pic:pic></a:graphicData></a:graphic>";

		/// <summary>A document with a 1600x1200 photo inline (300x225 pt) and one floating (240x180 pt
		/// at 100,50 pt, square wrap); each of headersFooters ("header first", "footer default", ...)
		/// adds that header or footer with the photo inline.</summary>
		internal static void MakeDocument(string path, params string[] headersFooters)
		{
			// Extents are in EMU at 12700 per point: 3810000 x 2857500 is 300 x 225 pt, 3048000 x
			// 2286000 is 240 x 180 pt, and the offsets 1270000 and 635000 are 100 and 50 pt.
			// wrapSquare is inserted just before docPr, where the anchor schema places the wrap
			// element.
			string body = "<w:p><w:r><w:t>Inline: </w:t></w:r><w:r><w:drawing><wp:inline>" + Picture("rId1", "cx=\"3810000\" cy=\"2857500\"") + "</wp:inline></w:drawing></w:r></w:p>"
				+ "<w:p><w:r><w:drawing><wp:anchor simplePos=\"0\" relativeHeight=\"2\" behindDoc=\"0\" locked=\"0\" layoutInCell=\"1\" allowOverlap=\"1\"><wp:simplePos x=\"0\" y=\"0\"/>"
				+ "<wp:positionH relativeFrom=\"column\"><wp:posOffset>1270000</wp:posOffset></wp:positionH><wp:positionV relativeFrom=\"paragraph\"><wp:posOffset>635000</wp:posOffset></wp:positionV>"
				+ Picture("rId2", "cx=\"3048000\" cy=\"2286000\"").Replace("<wp:docPr", "<wp:wrapSquare wrapText=\"bothSides\"/><wp:docPr") + "</wp:anchor></w:drawing></w:r><w:r><w:t>Floating.</w:t></w:r></w:p>";
			string ns = "xmlns:w=\"" + W + "\" xmlns:r=\"" + R + "\" xmlns:wp=\"" + WP + "\" xmlns:a=\"" + A + "\" xmlns:pic=\"http://schemas.openxmlformats.org/drawingml/2006/picture\"";
			string rel = "<Relationship Id=\"{0}\" Type=\"http://schemas.openxmlformats.org/officeDocument/2006/relationships/{1}\" Target=\"{2}\"/>";
			// The loop fills sect with header and footer references for the section properties,
			// and rels with their relationships.
			string sect = "", rels = "";
			using (ZipArchive zip = ZipFile.Open(path, ZipArchiveMode.Create))
			{
				// Writes one text part; the writer is disposed before the next entry is created.
				Action<string, string> text = (name, xml) => { using (StreamWriter s = new StreamWriter(zip.CreateEntry(name).Open())) s.Write(xml); };
				for (int i = 0; i < headersFooters.Length; i++)
				{
					// "header first" splits into the kind and the reference type; the index i
					// keeps names unique, for example header0.xml with relationship rIdH0.
					string[] part = headersFooters[i].Split(' ');
					string name = part[0] + i + ".xml", tag = part[0] == "header" ? "w:hdr" : "w:ftr";
					// Each header or footer shows the photo at 1270000 x 952500 EMU (100 x 75 pt)
					// through its own relationships, whose rId1 resolves to
					// word/media/image1.jpeg.
					text("word/" + name, "<" + tag + " " + ns + "><w:p><w:r><w:drawing><wp:inline>" + Picture("rId1", "cx=\"1270000\" cy=\"952500\"") + "</wp:inline></w:drawing></w:r></w:p></" + tag + ">");
					text("word/_rels/" + name + ".rels", "<Relationships xmlns=\"http://schemas.openxmlformats.org/package/2006/relationships\">" + string.Format(rel, "rId1", "image", "media/image1.jpeg") + "</Relationships>");
					rels += string.Format(rel, "rIdH" + i, part[0], name);
					// A first-page reference also adds titlePg, which a section needs before its
					// first-page header or footer is shown.
					sect += "<w:" + part[0] + "Reference w:type=\"" + part[1] + "\" r:id=\"rIdH" + i + "\"/>" + (part[1] == "first" ? "<w:titlePg/>" : "");
				}
				text("[Content_Types].xml", "<Types xmlns=\"http://schemas.openxmlformats.org/package/2006/content-types\"><Default Extension=\"rels\" ContentType=\"application/vnd.openxmlformats-package.relationships+xml\"/>"
					+ "<Default Extension=\"xml\" ContentType=\"application/xml\"/><Default Extension=\"jpeg\" ContentType=\"image/jpeg\"/><Override PartName=\"/word/document.xml\" ContentType=\"application/vnd.openxmlformats-officedocument.wordprocessingml.document.main+xml\"/></Types>");
				text("_rels/.rels", "<Relationships xmlns=\"http://schemas.openxmlformats.org/package/2006/relationships\">" + string.Format(rel, "rId1", "officeDocument", "word/document.xml") + "</Relationships>");
				// rId1 and rId2 are the two body photos that Picture's blips embed; the header and
				// footer relationships follow them.
				text("word/_rels/document.xml.rels", "<Relationships xmlns=\"http://schemas.openxmlformats.org/package/2006/relationships\">"
					+ string.Format(rel, "rId1", "image", "media/image1.jpeg") + string.Format(rel, "rId2", "image", "media/image2.jpeg") + rels + "</Relationships>");
				text("word/document.xml", "<w:document " + ns + "><w:body>" + body + "<w:sectPr>" + sect + "</w:sectPr></w:body></w:document>");
				// Each of the two images is drawn separately at 1600 x 1200 and saved at quality
				// 95, so both are large before compression.
				foreach (string name in new[] { "word/media/image1.jpeg", "word/media/image2.jpeg" })
					using (System.Drawing.Bitmap photo = ICLTests.MakePhoto(1600, 1200))
					using (MemoryStream m = new MemoryStream())
					{
						EncoderParameters q = new EncoderParameters(1);
						q.Param[0] = new EncoderParameter(Encoder.Quality, 95L);
						photo.Save(m, ImageCodecInfo.GetImageEncoders().First(c => c.MimeType == "image/jpeg"), q);
						byte[] jpeg = m.ToArray();
						// 72 dpi in the JFIF header, as a camera writes it (Mono's encoder leaves it out).
						jpeg[13] = 1; jpeg[15] = 72; jpeg[17] = 72;
						using (Stream s = zip.CreateEntry(name).Open()) s.Write(jpeg, 0, jpeg.Length);
					}
			}
		}

		/// <summary>Each picture of a .docx: inline or not, extent and offsets in EMU, and its image.</summary>
		static (bool inline, string size, string pos, byte[] image)[] Pictures(string path)
		{
			using (ZipArchive zip = ZipFile.OpenRead(path))
			{
				Func<string, byte[]> part = n => { using (MemoryStream m = new MemoryStream()) { zip.GetEntry(n).Open().CopyTo(m); return m.ToArray(); } };
				XDocument rels = XDocument.Load(new MemoryStream(part("word/_rels/document.xml.rels")));
				return XDocument.Load(new MemoryStream(part("word/document.xml"))).Descendants(W + "drawing").Select(d =>
				{
					// The first child of a drawing is its wp:inline or wp:anchor element.
					XElement box = d.Elements().First();
					string rid = (string)box.Descendants(A + "blip").First().Attribute(R + "embed");
					string target = (string)rels.Root.Elements().First(x => (string)x.Attribute("Id") == rid).Attribute("Target");
					// Position is the joined text of positionH and positionV: "1270000635000" for
					// the floating photo and empty for the inline one. Only drawings in
					// document.xml are read, so header and footer pictures are not included.
					return (box.Name.LocalName == "inline", box.Element(WP + "extent").ToString(SaveOptions.DisableFormatting),
						string.Concat(box.Elements().Where(e => e.Name.LocalName.StartsWith("position")).Select(e => e.Value)), part("word/" + target));
				}).ToArray();
			}
		}

		[Fact]
		public void CompressDocumentRecompressesBothPicturesInPlace()
		{
			string input = Path.Combine(dir, "photos.docx"), output = Path.Combine(dir, "photos-out.docx");
			MakeDocument(input);

			WRDCompLibraryResultArgs result = Compress(dir, input, output);

			Assert.Null(result.FatalException);
			Assert.False(result.IsOriginal);
			Assert.Equal(new FileInfo(input).Length, result.OldFileLength);
			Assert.Equal(new FileInfo(output).Length, result.NewFileLength);
			// The output must be under a quarter of the input, with a reported reduction above 75
			// percent.
			Assert.True(result.NewFileLength < result.OldFileLength / 4, result.NewFileLength + " of " + result.OldFileLength);
			Assert.True(result.Reduction > 75);
			var before = Pictures(input);
			var after = Pictures(output);
			// Kind, extent and offsets must match in order, so both pictures keep their layout.
			Assert.Equal(before.Select(p => (p.inline, p.size, p.pos)), after.Select(p => (p.inline, p.size, p.pos)));
			foreach (var p in after)
				using (System.Drawing.Image img = System.Drawing.Image.FromStream(new MemoryStream(p.image)))
				{
					Assert.Equal(ImageFormat.Jpeg.Guid, img.RawFormat.Guid);
					// Each image is still a JPEG, scaled down from 1600 pixels but kept wider than
					// 300.
					Assert.True(img.Width < 1600 && img.Width > 300, "width " + img.Width);
				}
		}

		[Fact]
		public void PicturesOfFirstPageHeaderAndOfPrimaryFooterAreCompressed()
		{
			string input = Path.Combine(dir, "headers.docx"), output = Path.Combine(dir, "headers-out.docx");
			MakeDocument(input, "header first", "footer default");

			WRDCompLibraryResultArgs result = Compress(dir, input, output);

			Assert.Null(result.FatalException);
			long photo;
			// The uncompressed size of the first body photo is the yardstick for every image in
			// the output.
			using (ZipArchive zip = ZipFile.OpenRead(input)) photo = zip.GetEntry("word/media/image1.jpeg").Length;
			// Every media entry of the output must be under a quarter of it, including the image
			// only the body uses.
			using (ZipArchive zip = ZipFile.OpenRead(output))
				foreach (ZipArchiveEntry media in zip.Entries.Where(e => e.FullName.StartsWith("word/media/")))
					Assert.True(media.Length < photo / 4, media.FullName + " " + media.Length + " of " + photo);
		}

		[Fact]
		public void CompressedDocumentIsAlreadyCompressedTheNextTime()
		{
			string input = Path.Combine(dir, "photos.docx"), output = Path.Combine(dir, "photos-out.docx");
			MakeDocument(input);
			// The fresh document is not yet marked, while compressing the output again must report
			// that it is.
			Assert.False(Compress(dir, input, output).IsAlreadyCompressed);

			WRDCompLibraryResultArgs again = Compress(dir, output, Path.Combine(dir, "photos-again.docx"));

			Assert.Null(again.FatalException);
			Assert.True(again.IsAlreadyCompressed);
		}

		[Fact]
		public void OldTempFoldersAreDeletedOnlyBesideTheTempFolder()
		{
			// old sits in the temp folder's parent beside the temp folder itself; other sits one
			// level higher, beside that parent, and shares the prefix.
			string parent = Path.Combine(dir, "WRDCompLib"), old = Path.Combine(parent, "WRDCompLib_"), other = Path.Combine(dir, "WRDCompLib notes");
			Directory.CreateDirectory(old);
			Directory.CreateDirectory(other);

			// Constructing the manager with default settings, without compressing anything, must
			// remove old and leave other.
			new WRDCompManager(new CompConfig(), false, parent + "\\WRDCompLib", false);

			Assert.False(Directory.Exists(old));
			Assert.True(Directory.Exists(other));
		}

		[Fact]
		public void FileThatIsNotADocumentGivesFatalException()
		{
			string input = Path.Combine(dir, "notes.docx"), output = Path.Combine(dir, "notes-out.docx");
			// Plain text cannot be opened as a package, so the result carries the exception and
			// reports the original with its length unchanged.
			File.WriteAllText(input, "plain text, not a document");

			WRDCompLibraryResultArgs result = Compress(dir, input, output);

			Assert.NotNull(result.FatalException);
			Assert.True(result.IsOriginal);
			Assert.Equal(result.OldFileLength, result.NewFileLength);
		}
	}
}
