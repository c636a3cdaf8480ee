using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace TACLibrary.SampleData
{
	/// <summary>
	/// Per-sample signals and detection p-values (DABG) of a result, read from the parts
	/// "signals_gene.txt", "dabg_gene.txt" (rows = tc_table rows) and "signals_exon.txt",
	/// "dabg_exon.txt" (rows = pj_table rows). Each part is tab-separated: a header line
	/// "ID" followed by the sample names, then one line per table row in table-row order, the row ID
	/// followed by one invariant-culture number per sample (empty = NaN).
	/// </summary>
	public class SampleDataReader
	{
		private readonly TACResult _result;
		private readonly Dictionary<string, float[][]> _parts = new Dictionary<string, float[][]>();

		internal SampleDataReader(TACResult result)
		{
			_result = result;
			using (var reader = new StreamReader(result.GetStreamByName(GetPartName(false, false))))
			{
				SampleCount = reader.ReadLine().Split('\t').Length - 1;
			}
		}

		public bool HasExonLevel
		{
			get { return _result.PartExists(GetPartName(true, false)); }
		}

		public bool HasDABG
		{
			get { return _result.PartExists(GetPartName(false, true)); }
		}

		public int SampleCount { get; }

		internal static string GetPartName(bool exonLevel, bool dabg)
		{
			return (dabg ? "dabg_" : "signals_") + (exonLevel ? "exon" : "gene") + ".txt";
		}

		/// <summary>The values of a tc_table row (or a pj_table row with <paramref name="exonLevel"/>); DABG p-values with <paramref name="dabg"/>.</summary>
		public ProbesetRow<float> GetProbesetRow(bool exonLevel, bool dabg, int rowIndex)
		{
			return new ProbesetRow<float>(GetRows(exonLevel, dabg)[rowIndex]);
		}

		public IProbesetRowReader<float> GetProbesetRowReader(bool exonLevel, bool dabg)
		{
			return new RowReader(GetRows(exonLevel, dabg));
		}

		private float[][] GetRows(bool exonLevel, bool dabg)
		{
			var partName = GetPartName(exonLevel, dabg);
			lock (_parts)
			{
				float[][] rows;
				if (!_parts.TryGetValue(partName, out rows))
				{
					using (var reader = new StreamReader(_result.GetStreamByName(partName)))
					{
						reader.ReadLine();
						rows = reader.ReadToEnd().Split('\n').Select(l => l.TrimEnd('\r')).Where(l => l.Length > 0)
							.Select(l => l.Split('\t').Skip(1).Select(ParseValue).ToArray()).ToArray();
					}
					_parts.Add(partName, rows);
				}
				return rows;
			}
		}

		private static float ParseValue(string cell)
		{
			return cell.Length == 0 ? float.NaN : float.Parse(cell, CultureInfo.InvariantCulture);
		}

		private class RowReader : IProbesetRowReader<float>
		{
			private readonly float[][] _rows;

			public RowReader(float[][] rows)
			{
				_rows = rows;
			}

			public ProbesetRow<float> Current { get; private set; }

			public void Seek(int rowIndex)
			{
				Current = new ProbesetRow<float>(_rows[rowIndex]);
			}

			public void Dispose()
			{
			}
		}
	}
}
