using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace TACLibrary.Analysis
{
	/// <summary>
	/// Sample attributes of the analysis (part attribute_table.xml):
	/// <code>
	/// &lt;AttributeTable&gt;
	///   &lt;Column name="Condition" type="GroupLabel"&gt;&lt;Level&gt;Control&lt;/Level&gt;&lt;Level&gt;Treated&lt;/Level&gt;&lt;/Column&gt;
	///   &lt;Row filePath="C:\data\S1.CEL"/&gt;   (one per sample, in sample_table row order)
	/// &lt;/AttributeTable&gt;
	/// </code>
	/// </summary>
	public class TACAttributeTable
	{
		public IEnumerable<TACAttributeColumn> Columns { get; private set; }

		public IEnumerable<TACAttributeRow> Rows { get; private set; }

		public static TACAttributeTable Deserialize(Stream stream)
		{
			XElement root;
			using (stream)
			{
				root = XDocument.Load(stream).Root;
			}
			return new TACAttributeTable
			{
				Columns = root.Elements("Column").Select(c => new TACAttributeColumn(
					(string)c.Attribute("name"),
					(TACAttributeColumnType)Enum.Parse(typeof(TACAttributeColumnType), (string)c.Attribute("type"), true),
					c.Elements("Level").Select(l => l.Value).ToList())).ToList(),
				Rows = root.Elements("Row").Select(r => new TACAttributeRow((string)r.Attribute("filePath"))).ToList()
			};
		}
	}

	/// <summary>
	/// One sample attribute with its levels.
	/// </summary>
	public class TACAttributeColumn
	{
		internal TACAttributeColumn(string columnName, TACAttributeColumnType columnType, IEnumerable<string> levels)
		{
			ColumnName = columnName;
			ColumnType = columnType;
			Levels = levels;
		}

		public string ColumnName { get; }
		public TACAttributeColumnType ColumnType { get; }
		public IEnumerable<string> Levels { get; }
	}

	/// <summary>
	/// One sample of the attribute table.
	/// </summary>
	public class TACAttributeRow
	{
		internal TACAttributeRow(string filePath)
		{
			FilePath = filePath;
		}

		/// <summary>Path of the sample's CEL file.</summary>
		public string FilePath { get; }
	}
}
