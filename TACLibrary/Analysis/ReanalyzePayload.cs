using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml.Linq;

namespace TACLibrary.Analysis
{
	/// <summary>
	/// Samples handed to a new analysis ("Reanalyze"): the attribute column names and, per sample,
	/// its file and attribute values. Passed on through the application config as base64 XML:
	/// <code>
	/// &lt;ReanalyzePayload&gt;&lt;Column&gt;Condition&lt;/Column&gt;…
	///   &lt;Row filePath="…"&gt;&lt;Attribute name="Condition" value="Control"/&gt;…&lt;/Row&gt;…
	/// &lt;/ReanalyzePayload&gt;
	/// </code>
	/// </summary>
	public class ReanalyzePayload
	{
		public List<string> Columns { get; set; }

		public List<ReanalyzeRow> Rows { get; set; }

		public string SerializeToBase64()
		{
			var root = new XElement("ReanalyzePayload",
				Columns.Select(c => new XElement("Column", c)),
				Rows.Select(r => new XElement("Row", new XAttribute("filePath", r.FilePath ?? string.Empty),
					r.KVPs.Select(a => new XElement("Attribute", new XAttribute("name", a.Name), new XAttribute("value", a.Value ?? string.Empty))))));
			return Convert.ToBase64String(Encoding.UTF8.GetBytes(root.ToString(SaveOptions.DisableFormatting)));
		}
	}

	/// <summary>
	/// One sample of a <see cref="ReanalyzePayload"/>.
	/// </summary>
	public class ReanalyzeRow
	{
		public string FilePath { get; set; }

		public List<ReanalyzeAttribute> KVPs { get; set; }
	}

	/// <summary>
	/// One attribute value of a sample.
	/// </summary>
	public class ReanalyzeAttribute
	{
		public ReanalyzeAttribute(string name, string value)
		{
			Name = name;
			Value = value;
		}

		internal string Name { get; }

		internal string Value { get; }
	}
}
