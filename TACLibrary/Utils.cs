using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;

namespace TACLibrary
{
	/// <summary>
	/// Shared helpers: number formatting and parsing (stored numbers use the English culture),
	/// fold-change conversions, ID and string helpers, and small environment calls.
	/// </summary>
	public static class Utils
	{
		#region Constants

		/// <summary>Culture of every number stored in result parts, settings and filters.</summary>
		public static readonly CultureInfo EnglishCulture = CultureInfo.GetCultureInfo("en-US");

		/// <summary>Extension of gene-list files.</summary>
		public const string EXT_TACGENELIST_TXT = ".gene_list.txt";

		/// <summary>File-dialog filter of gene-list files.</summary>
		public const string FILTER_GeneList = "Gene List Files (*" + EXT_TACGENELIST_TXT + ")|*" + EXT_TACGENELIST_TXT;

		/// <summary>Characters that may not appear in file names, graph names or gene-list names.</summary>
		private static readonly char[] _illegalNameCharacters = { '\\', '/', ':', '*', '?', '"', '<', '>', '|' };

		private static readonly Regex _groupColumnRegex = new Regex(@"^group(\d+)_", RegexOptions.Compiled);

		#endregion

		#region Formatting

		/// <summary>Display text of a value in the current culture, see <see cref="RoundDoubleToString"/>.</summary>
		public static string RoundFloatToString(float value)
		{
			return RoundDoubleToString(value);
		}

		/// <summary>
		/// Display text in the current culture: two decimals at most for values of magnitude 1 or
		/// more (12.3456 gives "12.35"), three significant digits below (0.012345 gives "0.0123").
		/// </summary>
		public static string RoundDoubleToString(double value)
		{
			if (double.IsNaN(value) || double.IsInfinity(value))
			{
				return value.ToString(CultureInfo.CurrentCulture);
			}
			value = RoundDouble(value);
			return value.ToString(Math.Abs(value) >= 1.0 || value == 0.0 ? "0.##" : "G3", CultureInfo.CurrentCulture);
		}

		/// <summary>
		/// P-value text in the current culture: four decimals at most from 0.001 up (0.01234 gives
		/// "0.0123"), scientific below (0.0000123 gives "1.23E-5").
		/// </summary>
		public static string PValueToString(double pValue)
		{
			if (double.IsNaN(pValue) || pValue == 0.0 || Math.Abs(pValue) >= 0.001)
			{
				return pValue.ToString("0.####", CultureInfo.CurrentCulture);
			}
			return pValue.ToString("0.##E+0", CultureInfo.CurrentCulture);
		}

		/// <summary>An English-format number shown in the current culture; text that is not a number is returned as it is.</summary>
		public static string ConvertFloat_EN_StringToCurrentLocale(string value)
		{
			float? f = ParseFloat_EN(value);
			return f.HasValue ? f.Value.ToString(CultureInfo.CurrentCulture) : value;
		}

		#endregion

		#region Parsing

		/// <summary>An English-format integer, or null when the text is not one.</summary>
		public static long? ParseLong_EN(string value)
		{
			long result;
			return long.TryParse(value, NumberStyles.Integer, EnglishCulture, out result) ? result : (long?)null;
		}

		/// <summary>An English-format number, or null when the text is not one.</summary>
		public static float? ParseFloat_EN(string value)
		{
			float result;
			return float.TryParse(value, NumberStyles.Float, EnglishCulture, out result) ? result : (float?)null;
		}

		/// <summary>
		/// Splits one line of a delimited file. A field may be quoted with '"' (a doubled quote
		/// inside stands for one quote); quotes are removed. A null line gives no fields.
		/// </summary>
		public static List<string> ParseLine(string line, char separator)
		{
			var fields = new List<string>();
			if (line == null)
			{
				return fields;
			}
			var field = new StringBuilder();
			bool quoted = false;
			for (int i = 0; i < line.Length; i++)
			{
				char c = line[i];
				if (quoted)
				{
					if (c != '"')
					{
						field.Append(c);
					}
					else if (i + 1 < line.Length && line[i + 1] == '"')
					{
						field.Append('"');
						i++;
					}
					else
					{
						quoted = false;
					}
				}
				else if (c == '"')
				{
					quoted = true;
				}
				else if (c == separator)
				{
					fields.Add(field.ToString());
					field.Clear();
				}
				else
				{
					field.Append(c);
				}
			}
			fields.Add(field.ToString());
			return fields;
		}

		/// <summary>
		/// Reads past the header block of an annotation file and returns the first other line (the
		/// column-name line), or null at the end of the file. Header lines start with "#%" and hold
		/// "key=value" (collected in <paramref name="headerLines"/>); other lines starting with '#'
		/// and blank lines are skipped.
		/// </summary>
		public static string SkipHeaders(StreamReader sr, out Dictionary<string, string> headerLines)
		{
			headerLines = new Dictionary<string, string>();
			string line;
			while ((line = sr.ReadLine()) != null)
			{
				if (line.StartsWith("#%", StringComparison.Ordinal))
				{
					string header = line.Substring(2);
					int eq = header.IndexOf('=');
					headerLines[eq < 0 ? header.Trim() : header.Substring(0, eq).Trim()] = eq < 0 ? string.Empty : header.Substring(eq + 1).Trim();
				}
				else if (line.Length > 0 && !line.StartsWith("#", StringComparison.Ordinal))
				{
					return line;
				}
			}
			return null;
		}

		#endregion

		#region Math

		/// <summary>
		/// Signed linear fold change to log2: 4 gives 2, -4 gives -2 (a positive ratio below 1 gives
		/// its negative log, 0.25 gives -2). NaN stays NaN; 0 gives 0.
		/// </summary>
		public static float LinearToLog(float value)
		{
			if (value > 0)
			{
				return (float)Math.Log(value, 2.0);
			}
			if (value < 0)
			{
				return -(float)Math.Log(-value, 2.0);
			}
			return value;
		}

		/// <summary>Log2 to signed linear fold change: 2 gives 4, -2 gives -4, 0 gives 1.</summary>
		public static float LogToLinear(float value)
		{
			return value >= 0 ? (float)Math.Pow(2.0, value) : -(float)Math.Pow(2.0, -value);
		}

		/// <summary>-log10 of a p-value; 0 is taken as the smallest positive float, so the result stays finite.</summary>
		public static float ConvertToNegLog10(double value)
		{
			return (float)-Math.Log10(value > 0 ? value : float.Epsilon);
		}

		/// <summary>Rounds to six significant digits, which removes the noise of binary fractions (0.1 + 0.2 gives 0.3).</summary>
		public static double RoundDouble(double value)
		{
			if (double.IsNaN(value) || double.IsInfinity(value))
			{
				return value;
			}
			return double.Parse(value.ToString("G6", CultureInfo.InvariantCulture), CultureInfo.InvariantCulture);
		}

		/// <summary>True for the double.MinValue/MaxValue sentinels of a minimum or maximum search that found nothing.</summary>
		public static bool IsMinOrMax(this double value)
		{
			return value == double.MinValue || value == double.MaxValue;
		}

		#endregion

		#region Ints

		/// <summary>Comma-separated integers, e.g. "3,0,1".</summary>
		public static string SerializeInts(IEnumerable<int> values)
		{
			return values == null ? null : string.Join(",", values.Select(v => v.ToString(CultureInfo.InvariantCulture)));
		}

		/// <summary>The integers of <see cref="SerializeInts"/>; null for null or empty text. Entries that are not integers are skipped.</summary>
		public static int[] DeserializeInts(string text)
		{
			if (string.IsNullOrEmpty(text))
			{
				return null;
			}
			var values = new List<int>();
			foreach (string item in text.Split(','))
			{
				int value;
				if (int.TryParse(item, NumberStyles.Integer, CultureInfo.InvariantCulture, out value))
				{
					values.Add(value);
				}
			}
			return values.ToArray();
		}

		#endregion

		#region Strings

		/// <summary>Removes <paramref name="suffix"/> from the end of <paramref name="s"/>; returns whether it did.</summary>
		public static bool TrimEnd(string suffix, ref string s, StringComparison comparison)
		{
			if (s == null || !s.EndsWith(suffix, comparison))
			{
				return false;
			}
			s = s.Substring(0, s.Length - suffix.Length);
			return true;
		}

		/// <summary>
		/// The ID used in the map file: surrounding white space and any version suffix after the
		/// first '.' are removed ("TC0100001.hg.1" gives "TC0100001").
		/// </summary>
		public static string GetTrimmedID(string id)
		{
			if (id == null)
			{
				return null;
			}
			id = id.Trim();
			int dot = id.IndexOf('.');
			return dot < 0 ? id : id.Substring(0, dot);
		}

		/// <summary>Returns false, with the first offending character, when the name holds a character not allowed in file names.</summary>
		public static bool CheckForIllegalCharacter(string name, out char badChar)
		{
			foreach (char c in name ?? string.Empty)
			{
				if (!c.IsFileNameCharacter())
				{
					badChar = c;
					return false;
				}
			}
			badChar = '\0';
			return true;
		}

		/// <summary>True when the character may appear in a file name.</summary>
		public static bool IsFileNameCharacter(this char c)
		{
			return !char.IsControl(c) && Array.IndexOf(_illegalNameCharacters, c) < 0;
		}

		#endregion

		#region Domain

		public static string GetAnalysisTypeName(AnalysisType analysisType)
		{
			switch (analysisType)
			{
				case AnalysisType.Primary_Gene: return "Gene Level Differential Expression Analysis";
				case AnalysisType.Primary_Exon: return "Exon Level Differential Expression Analysis";
				case AnalysisType.AS_Conservative: return "Alternative Splicing Analysis (Conservative)";
				case AnalysisType.AS_Extended: return "Alternative Splicing Analysis (Extended)";
				case AnalysisType.AnOVa: return "ANOVA";
				case AnalysisType.EmpiricalBayes: return "Empirical Bayes (Limma)";
				case AnalysisType.Expression: return "Expression Analysis";
				case AnalysisType.FusionRPKM: return "Fusion (RPKM)";
				case AnalysisType.GroupWise_2Factors: return "Exploratory Grouping Analysis (2 Factors)";
				case AnalysisType.GroupWise_3Factors: return "Exploratory Grouping Analysis (3 Factors)";
				case AnalysisType.Template: return "Template";
				case AnalysisType.Text: return "Text";
				default: return analysisType.ToString();
			}
		}

		/// <summary>True for analyses with probe-set (exon, PSR, junction) level results.</summary>
		public static bool IsExonLv(AnalysisType analysisType)
		{
			return analysisType == AnalysisType.Primary_Exon || analysisType == AnalysisType.AS_Conservative || analysisType == AnalysisType.AS_Extended;
		}

		/// <summary>Zero-based group index of a "group{N}_…" column key ("group2_avg" gives 1), or -1.</summary>
		public static int GetGroupColumnIndex(string groupAvgColumnKey)
		{
			var match = _groupColumnRegex.Match(groupAvgColumnKey ?? string.Empty);
			return match.Success ? int.Parse(match.Groups[1].Value, CultureInfo.InvariantCulture) - 1 : -1;
		}

		#endregion

		#region Environment

		/// <summary>Shows files (selected in their folder) or folders in Explorer; failures are only logged.</summary>
		public static void OpenFilesOrFoldersInExplorer(params string[] paths)
		{
			foreach (string path in paths)
			{
				try
				{
					Process.Start("explorer.exe", Directory.Exists(path) ? "\"" + path + "\"" : "/select,\"" + path + "\"");
				}
				catch (Exception ex)
				{
					Logger.LogException(ex);
				}
			}
		}

		/// <summary>Deletes a file if it can; failures are only logged.</summary>
		public static void TryDelete(string path)
		{
			try
			{
				if (File.Exists(path))
				{
					File.Delete(path);
				}
			}
			catch (Exception ex)
			{
				Logger.LogException(ex);
			}
		}

		/// <summary>Version of the running application.</summary>
		public static string GetApplicationVersion()
		{
			return (Assembly.GetEntryAssembly() ?? typeof(Utils).Assembly).GetName().Version.ToString();
		}

		/// <summary>Full path of a file in the application folder.</summary>
		public static string GetAssemblyFilePath(string fileName)
		{
			return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, fileName);
		}

		#endregion
	}
}
