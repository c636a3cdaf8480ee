using System;
using System.Collections.Generic;
using System.IO;

namespace TACLibrary.Analysis
{
	/// <summary>
	/// Share of the variation explained by one factor (parts sources_of_variations.txt and
	/// sources_of_variations_before.txt, the latter before batch correction). Tab-separated text:
	/// a header line, then per factor its name, its <see cref="TACAttributeColumnType"/> name and the
	/// value (English format).
	/// </summary>
	public class SourcesOfVariation
	{
		public string FactorName { get; private set; }
		public TACAttributeColumnType FactorType { get; private set; }
		public double Value { get; private set; }

		public static List<SourcesOfVariation> ReadFromStream(Stream stream)
		{
			var list = new List<SourcesOfVariation>();
			using (var reader = new StreamReader(stream))
			{
				reader.ReadLine();
				string line;
				while ((line = reader.ReadLine()) != null)
				{
					if (line.Length == 0)
					{
						continue;
					}
					string[] f = line.Split('\t');
					list.Add(new SourcesOfVariation
					{
						FactorName = f[0],
						FactorType = (TACAttributeColumnType)Enum.Parse(typeof(TACAttributeColumnType), f[1], true),
						Value = double.Parse(f[2], Utils.EnglishCulture)
					});
				}
			}
			return list;
		}
	}
}
