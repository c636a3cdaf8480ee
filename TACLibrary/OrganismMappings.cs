using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace TACLibrary
{
	/// <summary>
	/// Organism of a UCSC-style genome version ("hg19", "mm10", "rn6", …), found by the letters before the
	/// version number.
	/// </summary>
	public class OrganismMappings
	{
		private static readonly Regex _prefixRegex = new Regex(@"^([A-Za-z]+?)\d*$", RegexOptions.Compiled);

		/// <summary>Genome-version prefix to Ensembl organism name.</summary>
		private readonly Dictionary<string, string> _ensemblNames = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
		{
			{ "hg", "Homo_sapiens" },
			{ "mm", "Mus_musculus" },
			{ "rn", "Rattus_norvegicus" },
			{ "canFam", "Canis_familiaris" },
			{ "bosTau", "Bos_taurus" },
			{ "susScr", "Sus_scrofa" },
			{ "rheMac", "Macaca_mulatta" },
			{ "galGal", "Gallus_gallus" },
			{ "danRer", "Danio_rerio" },
			{ "dm", "Drosophila_melanogaster" },
			{ "ce", "Caenorhabditis_elegans" },
			{ "sacCer", "Saccharomyces_cerevisiae" }
		};

		public static OrganismMappings Instance { get; } = new OrganismMappings();

		private OrganismMappings()
		{
		}

		/// <summary>
		/// The organism of a genome version: the Ensembl name ("Homo_sapiens") or, without
		/// <paramref name="ensemblName"/>, the scientific name ("Homo sapiens"); null when unsupported.
		/// </summary>
		public string GetOrganismName(string genomeVersion, bool ensemblName)
		{
			var match = _prefixRegex.Match((genomeVersion ?? string.Empty).Trim());
			string name;
			if (!match.Success || !_ensemblNames.TryGetValue(match.Groups[1].Value, out name))
			{
				return null;
			}
			return ensemblName ? name : name.Replace('_', ' ');
		}
	}
}
