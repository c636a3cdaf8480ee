using System;
using System.Xml.Linq;
using TACLibrary.Table;

namespace TACLibrary.Threshold
{
	/// <summary>
	/// A QC threshold on the samples (a Threshold element of config_version.xml:
	/// name, type (a <see cref="TACThresholdType"/> name), value1 = the sample_table key of the QC
	/// metric, value2 = the limit as an English-format number). Its pass/fail values form a
	/// computed column keyed by the threshold name.
	/// </summary>
	public class SampleThreshold
	{
		internal SampleThreshold(XElement e)
		{
			Name = (string)e.Attribute("name");
			ThresholdType = (TACThresholdType)Enum.Parse(typeof(TACThresholdType), (string)e.Attribute("type"), true);
			Value1 = (string)e.Attribute("value1");
			Value2 = (string)e.Attribute("value2");
			ColID = new ColumnIdentifier(Name);
		}

		/// <summary>Id of the computed pass/fail column.</summary>
		public ColumnIdentifier ColID { get; }

		/// <summary>Display name, e.g. "Signal Threshold"; also the name of the pass/fail column.</summary>
		public string Name { get; }

		public TACThresholdType ThresholdType { get; }

		/// <summary>sample_table key of the QC metric.</summary>
		public string Value1 { get; }

		/// <summary>The limit, an English-format number.</summary>
		public string Value2 { get; }

		/// <summary>
		/// Pass/fail per sample: the metric compared with the limit by <see cref="ThresholdType"/>;
		/// missing where the sample has no metric value or the table lacks the metric.
		/// </summary>
		public ITableColumn<bool> GetColumn(ITableAccessor sampleTable)
		{
			return new ThresholdColumn(this, Evaluate(sampleTable));
		}

		/// <summary>Whether the table has the columns the threshold reads.</summary>
		internal virtual bool AppliesTo(ITableAccessor sampleTable)
		{
			return sampleTable.HasColumn(new ColumnIdentifier(Value1));
		}

		/// <summary>The pass/fail function of a row (null = no value).</summary>
		internal virtual Func<int, bool?> Evaluate(ITableAccessor sampleTable)
		{
			var metric = sampleTable.TryGetColumn<float>(new ColumnIdentifier(Value1));
			float limit = Utils.ParseFloat_EN(Value2) ?? float.NaN;
			return row =>
			{
				float value;
				if (metric == null || !metric.TryGetValue(row, out value) || float.IsNaN(value))
				{
					return null;
				}
				return ThresholdType == TACThresholdType.Maximum ? value <= limit : value >= limit;
			};
		}
	}
}
