using System.Text.RegularExpressions;

namespace TACLibrary
{
	/// <summary>
	/// Keys of the per-contrast analysis columns of tc_table and pj_table. Group indices passed in
	/// are zero-based; the keys are one-based ("group1_avg"). Alternative-splicing (pj_table) keys
	/// end in "_as".
	/// </summary>
	public static class ColumnKeys_Analysis
	{
		private const string AltSpliceSuffix = "_as";

		private static string Format(string pattern, int groupIndex, bool altSplice)
		{
			return string.Format(pattern, groupIndex + 1) + (altSplice ? AltSpliceSuffix : string.Empty);
		}

		/// <summary>Group average signal (log2): "group{N}_avg", "group{N}_avg_as".</summary>
		public static class Group_Avg
		{
			public const string G1Key = "group1_avg";
			public const string G2Key = "group2_avg";

			private static readonly Regex _regex = new Regex(@"^group\d+_avg(_as)?$", RegexOptions.Compiled);

			public static string FormatKey(int groupIndex, bool altSplice)
			{
				return Format("group{0}_avg", groupIndex, altSplice);
			}

			public static bool IsGroupAvgColumn(string key)
			{
				return key != null && _regex.IsMatch(key);
			}
		}

		/// <summary>Whether a group is expressed (bool): "group{N}_expressed", "group{N}_expressed_as".</summary>
		public static class Group_IsExpressed
		{
			private static readonly Regex _regex = new Regex(@"^group\d+_expressed(_as)?$", RegexOptions.Compiled);

			public static string FormatKey(int groupIndex, bool altSplice)
			{
				return Format("group{0}_expressed", groupIndex, altSplice);
			}

			public static bool IsExpressedColumn(string key)
			{
				return key != null && _regex.IsMatch(key);
			}
		}

		/// <summary>Group average normalized to the gene level (log2): "group{N}_normalized", "group{N}_normalized_as".</summary>
		public static class Group_Normalized
		{
			private static readonly Regex _regex = new Regex(@"^group\d+_normalized(_as)?$", RegexOptions.Compiled);

			public static string FormatKey(int groupIndex, bool altSplice)
			{
				return Format("group{0}_normalized", groupIndex, altSplice);
			}

			public static bool IsNormalizedColumn(string key)
			{
				return key != null && _regex.IsMatch(key);
			}
		}

		/// <summary>Keys of columns computed by the viewer.</summary>
		public static class Expressed
		{
			public const string ExpressedInAtleastOne_as = "ExpressedInAtleastOne_as";
		}

		/// <summary>Fold changes of the two sub-contrasts of a sub-contrast comparison (gene level).</summary>
		public static class SubContrast_FoldChange
		{
			public const string G1Key = "subcontrast1_fold_change";
			public const string G2Key = "subcontrast2_fold_change";

			public static bool IsSubContrastFoldChangeColumn_Gene(string key)
			{
				return key == G1Key || key == G2Key;
			}
		}

		/// <summary>Splicing indices of the sub-contrasts: "subcontrast{N}_splice_index_as".</summary>
		public static class SubContrast_SplicingIndex
		{
			private static readonly Regex _regex = new Regex(@"^subcontrast\d+_splice_index_as$", RegexOptions.Compiled);

			public static bool IsSubContrastSplicingIndexColumn(string key)
			{
				return key != null && _regex.IsMatch(key);
			}
		}
	}
}
