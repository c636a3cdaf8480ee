// Replacement for the outside library GPML (assembly PathwaysViewer): only the members the project
// calls, written from the callers. GPML is read for real, by local element names, so every GPML
// version (2008a, 2010a, 2013a) is understood.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Xml.Linq;
using Pathways;
using Pathways.Elements;
using PathwaysViewer;

namespace GPML
{
	/// <summary>
	/// Reads the GPML document of a pathway: its gene symbols, or the whole drawable document.
	/// </summary>
	public sealed class PathwayDocumentReader
	{
		public PathwayDocumentReader(IPathwayInfo info)
		{
			PathwayInfo = info;
		}

		public IPathwayInfo PathwayInfo { get; }

		/// <summary>
		/// One gene symbol per distinct data-node label, with the databases of that label's Xrefs.
		/// </summary>
		public async Task<PathwayDocumentInfo> ReadDocumentInfoAsync()
		{
			XElement root = await LoadAsync().ConfigureAwait(false);
			List<GeneSymbol> symbols = Children(root, "DataNode")
				.GroupBy(TextLabel)
				.Where(g => g.Key.Length > 0)
				.Select(g => new GeneSymbol(g.Key, g.Select(n => Attribute(Child(n, "Xref"), "Database")).Where(d => d.Length > 0).Distinct().ToList()))
				.ToList();
			return new PathwayDocumentInfo(PathwayInfo, symbols);
		}

		/// <summary>
		/// The pathway's name, comments, publication references and data nodes (placed by their
		/// Graphics centre and size).
		/// </summary>
		internal async Task<PathwayDocument> ReadDocumentAsync()
		{
			XElement root = await LoadAsync().ConfigureAwait(false);
			var references = root.Descendants().Where(e => e.Name.LocalName == "PublicationXref")
				.Select((x, i) => new { Id = x.Attributes().FirstOrDefault(a => a.Name.LocalName.ToLowerInvariant() == "id")?.Value ?? string.Empty,
					Reference = new BiopaxReference(i + 1, Value(x, "ID"), Value(x, "DB"), Value(x, "TITLE"), Value(x, "SOURCE"), Value(x, "YEAR"),
						Children(x, "AUTHORS").Select(a => a.Value.Trim()).ToList()) })
				.ToList();
			var document = new PathwayDocument(Attribute(root, "Name"),
				Children(root, "Comment").Select(c => new Comment(c.Value.Trim(), Attribute(c, "Source"))).ToList(),
				references.Select(r => r.Reference).ToList());
			foreach (XElement node in Children(root, "DataNode"))
			{
				XElement graphics = Child(node, "Graphics");
				double width = Number(graphics, "Width");
				double height = Number(graphics, "Height");
				var bounds = new Rect(Number(graphics, "CenterX") - width / 2, Number(graphics, "CenterY") - height / 2, width, height);
				var cited = Children(node, "BiopaxRef").Select(r => r.Value.Trim()).ToList();
				document.ChildElements.Add(new DataNode(document, TextLabel(node), Attribute(node, "GraphId"), bounds,
					references.Where(r => cited.Contains(r.Id)).Select(r => r.Reference).ToArray()));
			}
			return document;
		}

		/// <summary>
		/// Unreadable data gives PathwayDocumentLoadException, XML that is not a Pathway gives
		/// PathwayDocumentValidationException.
		/// </summary>
		private async Task<XElement> LoadAsync()
		{
			XElement root;
			try
			{
				byte[] data = await PathwayInfo.Source.GetPathwayAsync().ConfigureAwait(false);
				using (var stream = new MemoryStream(data))
					root = XElement.Load(stream);
			}
			catch (Exception e)
			{
				throw new PathwayDocumentLoadException(e);
			}
			if (root.Name.LocalName != "Pathway")
				throw new PathwayDocumentValidationException("The document is not a GPML pathway: its root is " + root.Name.LocalName + ".");
			return root;
		}

		private static IEnumerable<XElement> Children(XElement element, string localName)
		{
			return element == null ? Enumerable.Empty<XElement>() : element.Elements().Where(e => e.Name.LocalName == localName);
		}

		private static XElement Child(XElement element, string localName)
		{
			return Children(element, localName).FirstOrDefault();
		}

		private static string Value(XElement element, string localName)
		{
			return Child(element, localName)?.Value.Trim() ?? string.Empty;
		}

		private static string Attribute(XElement element, string name)
		{
			return element?.Attribute(name)?.Value ?? string.Empty;
		}

		private static string TextLabel(XElement node)
		{
			return Attribute(node, "TextLabel").Trim();
		}

		private static double Number(XElement element, string name)
		{
			double value;
			return double.TryParse(Attribute(element, name), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out value) ? value : 0;
		}
	}
}
