using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using TACLibrary.Config;
using TACLibrary.Threshold;

namespace TACLibrary.Analysis
{
	/// <summary>
	/// Analysis configuration of a result (part config_version.xml): its version, the sample QC
	/// thresholds and the predefined sample graphs.
	/// <code>
	/// &lt;ConfigVersion version="1.0"&gt;
	///   &lt;Threshold name="Signal Threshold" type="Minimum" value1="all_probeset_mean" value2="4.5"/&gt;
	///   &lt;Threshold name="QC Threshold" type="Category"&gt; (nested Threshold elements) &lt;/Threshold&gt;
	///   &lt;Plot name="Signal" graphType="SampleLinePlot" data="all_probeset_mean;pos_vs_neg_auc"/&gt;
	/// &lt;/ConfigVersion&gt;
	/// </code>
	/// </summary>
	public class ConfigVersion
	{
		internal const string PartName = "config_version.xml";

		/// <summary>sample_table key of the positive-vs-negative AUC QC metric.</summary>
		private const string PosNegAUCKey = "pos_vs_neg_auc";

		private ConfigVersion(XElement root)
		{
			Version = (string)root?.Attribute("version");
			Thresholds = root == null ? new List<SampleThreshold>() : root.Elements("Threshold").Select(SampleThresholdTable.CreateThreshold).ToList();
			Plots = root == null ? new List<TACPlot>() : root.Elements("Plot").Select(e => new TACPlot(e)).ToList();
		}

		/// <summary>Version of the analysis; null when the result has no configuration.</summary>
		public string Version { get; }

		public IEnumerable<TACPlot> Plots { get; }

		internal IList<SampleThreshold> Thresholds { get; }

		/// <summary>The threshold on the positive-vs-negative AUC metric (also inside a category), or null.</summary>
		public SampleThreshold GetPosNegAUCThreshold()
		{
			return Thresholds.SelectMany(t => t is CategorySampleThreshold c ? c.Thresholds : new[] { t })
				.FirstOrDefault(t => t.Value1 == PosNegAUCKey);
		}

		internal static ConfigVersion Read(Stream stream)
		{
			return new ConfigVersion(stream == null ? null : XDocument.Load(stream).Root);
		}
	}
}
