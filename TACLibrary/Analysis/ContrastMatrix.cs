using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace TACLibrary.Analysis
{
	/// <summary>
	/// The contrasts of a result (part contrast_matrix.xml):
	/// <code>
	/// &lt;ContrastMatrix&gt;
	///   &lt;Contrast index="0" name="Treated vs Control" type="Pairwise" [internalSubContrast="false"] [inverse="false"]
	///             [baseLine="Control"] [inverseFactor="false"]&gt;
	///     &lt;SubGroup name="Treated" samples="3,4,5"/&gt;   (sample_table row indices)
	///     &lt;SubGroup name="Control" samples="0,1,2"/&gt;
	///   &lt;/Contrast&gt;
	/// &lt;/ContrastMatrix&gt;
	/// </code>
	/// type is a <see cref="ContrastType"/> name; for a comparison the first subgroup is group 1.
	/// </summary>
	public class ContrastMatrix
	{
		internal const string PartName = "contrast_matrix.xml";

		private ContrastMatrix(List<Contrast> contrasts)
		{
			Contrasts = contrasts;
		}

		public List<Contrast> Contrasts { get; }

		internal static ContrastMatrix Read(Stream stream)
		{
			var root = XDocument.Load(stream).Root;
			return new ContrastMatrix(root.Elements("Contrast").Select(c => new Contrast(
				(int)c.Attribute("index"),
				(string)c.Attribute("name"),
				(ContrastType)Enum.Parse(typeof(ContrastType), (string)c.Attribute("type"), true),
				(bool?)c.Attribute("internalSubContrast") ?? false,
				(bool?)c.Attribute("inverse") ?? false,
				(string)c.Attribute("baseLine") ?? (string)c.Element("SubGroup")?.Attribute("name"),
				(bool?)c.Attribute("inverseFactor") ?? false,
				c.Elements("SubGroup").Select(g => new KeyValuePair<string, int[]>(
					(string)g.Attribute("name"), Utils.DeserializeInts((string)g.Attribute("samples")) ?? new int[0])).ToList())).ToList());
		}
	}
}
