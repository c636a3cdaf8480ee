using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using TACLibrary.Analysis;
using TACLibrary.Table;

namespace TACLibrary.Threshold
{
	/// <summary>
	/// The thresholds of the analysis configuration that apply to a sample table (those whose QC
	/// metrics are sample_table columns), and the QC metric keys they read.
	/// </summary>
	public class SampleThresholdTable
	{
		public SampleThresholdTable(ConfigVersion configVersion, ITableAccessor sampleTable)
		{
			Thresholds = sampleTable == null ? new List<SampleThreshold>()
				: configVersion.Thresholds.Where(t => t.AppliesTo(sampleTable)).ToList();
			Mappings = new Dictionary<string, SampleThreshold>();
			foreach (var threshold in Thresholds)
			{
				var category = threshold as CategorySampleThreshold;
				foreach (var t in category != null ? category.Thresholds : new[] { threshold })
				{
					if (!string.IsNullOrEmpty(t.Value1))
					{
						Mappings[t.Value1] = t;
					}
				}
			}
		}

		public IList<SampleThreshold> Thresholds { get; }

		/// <summary>sample_table key of a QC metric to the threshold on it.</summary>
		public IDictionary<string, SampleThreshold> Mappings { get; }

		internal static SampleThreshold CreateThreshold(XElement e)
		{
			return string.Equals((string)e.Attribute("type"), nameof(TACThresholdType.Category), StringComparison.OrdinalIgnoreCase)
				? new CategorySampleThreshold(e) : new SampleThreshold(e);
		}
	}
}
