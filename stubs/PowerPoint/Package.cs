// Stand-in for PowerPoint (Microsoft.Office.Interop.PowerPoint); PowerPoint can't run here, see README.md.
// The .pptx zip held in memory: its parts, their relationships and content types.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Xml.Linq;

namespace Microsoft.Office.Interop.PowerPoint
{
	internal class Package
	{
		internal static readonly XNamespace P = "http://schemas.openxmlformats.org/presentationml/2006/main";
		internal static readonly XNamespace A = "http://schemas.openxmlformats.org/drawingml/2006/main";
		internal static readonly XNamespace R = "http://schemas.openxmlformats.org/officeDocument/2006/relationships";
		static readonly XNamespace PR = "http://schemas.openxmlformats.org/package/2006/relationships";
		static readonly XNamespace CT = "http://schemas.openxmlformats.org/package/2006/content-types";
		internal const string RelType = "http://schemas.openxmlformats.org/officeDocument/2006/relationships/";
		const string ContentTypes = "[Content_Types].xml";

		readonly List<string> names = new List<string>();
		readonly Dictionary<string, byte[]> bytes = new Dictionary<string, byte[]>();
		readonly Dictionary<string, XDocument> docs = new Dictionary<string, XDocument>();

		/// <summary>Paths may be written with backslashes, as on Windows.</summary>
		internal Package(string path)
		{
			path = path.Replace('\\', '/');
			using (ZipArchive zip = ZipFile.OpenRead(path))
				foreach (ZipArchiveEntry e in zip.Entries)
				{
					if (e.FullName.EndsWith("/")) continue;
					MemoryStream ms = new MemoryStream();
					using (Stream s = e.Open()) s.CopyTo(ms);
					names.Add(e.FullName);
					bytes[e.FullName] = ms.ToArray();
				}
			if (!bytes.ContainsKey(ContentTypes)) throw new InvalidDataException("Not a presentation: " + path);
		}

		internal bool Has(string part) { return part != null && (docs.ContainsKey(part) || bytes.ContainsKey(part)); }

		internal byte[] Bytes(string part) { return bytes[part]; }

		internal XDocument Xml(string part)
		{
			XDocument d;
			if (!docs.TryGetValue(part, out d))
			{
				d = XDocument.Load(new MemoryStream(bytes[part]));
				docs[part] = d;
			}
			return d;
		}

		internal void Put(string part, XDocument doc, string contentType)
		{
			if (!names.Contains(part)) names.Add(part);
			docs[part] = doc;
			if (contentType != null) SetOverride(part, contentType);
		}

		internal void Put(string part, byte[] data)
		{
			if (!names.Contains(part)) names.Add(part);
			bytes[part] = data;
			string ext = Path.GetExtension(part).TrimStart('.').ToLowerInvariant();
			XElement types = Xml(ContentTypes).Root;
			if (!types.Elements(CT + "Default").Any(d => ((string)d.Attribute("Extension")).ToLowerInvariant() == ext))
				types.AddFirst(new XElement(CT + "Default", new XAttribute("Extension", ext),
					new XAttribute("ContentType", ext == "jpg" || ext == "jpeg" ? "image/jpeg" : ext == "emf" || ext == "wmf" ? "image/x-" + ext : "image/" + ext)));
		}

		internal void SetOverride(string part, string contentType)
		{
			Xml(ContentTypes).Root.Add(new XElement(CT + "Override", new XAttribute("PartName", "/" + part), new XAttribute("ContentType", contentType)));
		}

		/// <summary>A free name "prefix" + n + ext.</summary>
		internal string NewName(string prefix, string ext)
		{
			int n = 1;
			while (names.Any(x => string.Equals(x, prefix + n + ext, StringComparison.OrdinalIgnoreCase))) n++;
			return prefix + n + ext;
		}

		static string RelsName(string part)
		{
			int i = part.LastIndexOf('/');
			return part.Substring(0, i + 1) + "_rels/" + part.Substring(i + 1) + ".rels";
		}

		internal XElement Rels(string part)
		{
			string rn = RelsName(part);
			if (!Has(rn)) Put(rn, new XDocument(new XElement(PR + "Relationships")), null);
			return Xml(rn).Root;
		}

		internal IEnumerable<XElement> RelList(string part) { return Rels(part).Elements(PR + "Relationship"); }

		static string Resolve(string part, string target)
		{
			return Uri.UnescapeDataString(new Uri(new Uri("http://p/" + part), target).AbsolutePath.TrimStart('/'));
		}

		/// <summary>The part a relationship id of a part points at (null for external or missing ones).</summary>
		internal string Target(string part, string rId)
		{
			XElement rel = RelList(part).FirstOrDefault(r => (string)r.Attribute("Id") == rId);
			if (rel == null || (string)rel.Attribute("TargetMode") == "External") return null;
			return Resolve(part, (string)rel.Attribute("Target"));
		}

		internal string TargetOfType(string part, string type)
		{
			XElement rel = RelList(part).FirstOrDefault(r => (string)r.Attribute("Type") == RelType + type);
			return rel == null ? null : Resolve(part, (string)rel.Attribute("Target"));
		}

		internal string AddRel(string part, string type, string target, bool external)
		{
			XElement rels = Rels(part);
			int n = 1;
			while (rels.Elements().Any(r => (string)r.Attribute("Id") == "rId" + n)) n++;
			string rel = target;
			if (!external) rel = Uri.UnescapeDataString(new Uri("http://p/" + part).MakeRelativeUri(new Uri("http://p/" + target)).ToString());
			XElement e = new XElement(PR + "Relationship", new XAttribute("Id", "rId" + n),
				new XAttribute("Type", RelType + type), new XAttribute("Target", rel));
			if (external) e.Add(new XAttribute("TargetMode", "External"));
			rels.Add(e);
			return "rId" + n;
		}

		internal string ExternalTarget(string part, string rId)
		{
			XElement rel = RelList(part).FirstOrDefault(r => (string)r.Attribute("Id") == rId);
			return rel == null ? null : (string)rel.Attribute("Target");
		}

		internal void Save(string path)
		{
			path = path.Replace('\\', '/');
			// Pictures, tags and links whose relationship no XML of a changed part names any more
			// go, and so do the parts no relationship reaches.
			foreach (string part in docs.Keys.ToList())
			{
				if (part.EndsWith(".rels") || part == ContentTypes || !Has(RelsName(part))) continue;
				HashSet<string> used = new HashSet<string>(docs[part].Descendants().Attributes()
					.Where(a => a.Name.Namespace == R).Select(a => a.Value));
				foreach (XElement rel in RelList(part).ToList())
				{
					string type = ((string)rel.Attribute("Type")).Substring(RelType.Length);
					if ((type == "image" || type == "tags" || type == "hyperlink") && !used.Contains((string)rel.Attribute("Id")))
						rel.Remove();
				}
			}
			HashSet<string> reach = new HashSet<string>();
			Stack<string> todo = new Stack<string>();
			todo.Push("");
			while (todo.Count > 0)
			{
				string part = todo.Pop();
				string rn = part == "" ? "_rels/.rels" : RelsName(part);
				if (!Has(rn)) continue;
				reach.Add(rn);
				foreach (XElement rel in Xml(rn).Root.Elements())
				{
					if ((string)rel.Attribute("TargetMode") == "External") continue;
					string t = Resolve(part == "" ? "x" : part, (string)rel.Attribute("Target"));
					if (Has(t) && reach.Add(t)) todo.Push(t);
				}
			}
			XElement types = Xml(ContentTypes).Root;
			types.Elements(CT + "Override").Where(o => !reach.Contains(((string)o.Attribute("PartName")).TrimStart('/'))).Remove();
			string tmp = path + ".tmp";
			using (FileStream fs = new FileStream(tmp, FileMode.Create))
			using (ZipArchive zip = new ZipArchive(fs, ZipArchiveMode.Create))
				foreach (string part in new[] { ContentTypes }.Concat(names.Where(reach.Contains)))
				{
					ZipArchiveEntry e = zip.CreateEntry(part, CompressionLevel.Optimal);
					using (Stream s = e.Open())
					{
						XDocument d;
						if (docs.TryGetValue(part, out d)) d.Save(s, SaveOptions.DisableFormatting);
						else s.Write(bytes[part], 0, bytes[part].Length);
					}
				}
			if (File.Exists(path)) File.Delete(path);
			File.Move(tmp, path);
		}
	}
}
