using System;
using System.Linq;
using TACLibrary;
using TACLibrary.Table;

namespace TACPCALibrary
{
	/// <summary>
	/// A sample of a result: its signals come from the result's sample data (read on first use, since
	/// plots of precomputed coordinates never need them) and its factors from the sample table.
	/// </summary>
	public class PCADataRow_TACResult : PCADataRow
	{
		private readonly Lazy<float[]> _signals;

		/// <param name="id">Not kept: the plot finds a point's sample through its RowVM.</param>
		public PCADataRow_TACResult(string id, int rowIndex, TACResult result, bool loadFactors)
		{
			_signals = new Lazy<float[]>(() => ReadSignals(result, rowIndex));
			if (loadFactors)
			{
				var samples = result.TableManager.GetTableAccessor("sample_table");
				foreach (var info in samples.Columns.Where(c => c.ColumnType == TableColumnType.FactorText))
				{
					string value;
					if (samples.GetColumn<string>(info.ColumnID).TryGetValue(rowIndex, out value))
					{
						Factors[info.ColumnID.ColumnKey] = value;
					}
				}
			}
		}

		public override float[] GetSignals()
		{
			return _signals.Value;
		}

		private static float[] ReadSignals(TACResult result, int sampleIndex)
		{
			var reader = result.SampleReader;
			var signals = new float[result.TableManager.GetTableAccessor(TACResult.TABLENAME_MAIN).RowCount];
			for (int i = 0; i < signals.Length; i++)
			{
				signals[i] = reader.GetProbesetRow(false, false, i).Samples[sampleIndex];
			}
			return signals;
		}
	}
}
