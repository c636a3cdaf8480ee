using System.Xml.Linq;

namespace TACLibrary.Config
{
	/// <summary>
	/// A predefined sample graph of the analysis configuration (a Plot element of
	/// config_version.xml; attributes named as the properties in camel case, e.g.
	/// graphType="SampleLinePlot" data="key1;key2" numOfTicksX="5" rangeY="0;10").
	/// </summary>
	public class TACPlot
	{
		internal TACPlot(XElement e)
		{
			Name = (string)e.Attribute("name");
			GraphType = (string)e.Attribute("graphType");
			Data = (string)e.Attribute("data") ?? string.Empty;
			Transpose = (bool?)e.Attribute("transpose");
			LabelSize = (int?)e.Attribute("labelSize");
			NumOfTicksX = (int?)e.Attribute("numOfTicksX");
			NumOfTicksY = (int?)e.Attribute("numOfTicksY");
			RangeX = (string)e.Attribute("rangeX");
			RangeY = (string)e.Attribute("rangeY");
			ShowGridX = (bool?)e.Attribute("showGridX");
			ShowGridY = (bool?)e.Attribute("showGridY");
			AutoScale = (bool?)e.Attribute("autoScale");
			ShowFilteredOnly = (bool?)e.Attribute("showFilteredOnly");
			ShowLegend = (bool?)e.Attribute("showLegend");
		}

		public string Name { get; }

		/// <summary>"SampleLinePlot" or "SampleBarPlot".</summary>
		public string GraphType { get; }

		/// <summary>sample_table column keys of the plotted values, separated by ';'.</summary>
		public string Data { get; }

		public bool? Transpose { get; }
		public int? LabelSize { get; }
		public int? NumOfTicksX { get; }
		public int? NumOfTicksY { get; }

		/// <summary>Custom axis range, in the text form GraphRange.Parse reads.</summary>
		public string RangeX { get; }

		public string RangeY { get; }
		public bool? ShowGridX { get; }
		public bool? ShowGridY { get; }
		public bool? AutoScale { get; }
		public bool? ShowFilteredOnly { get; }
		public bool? ShowLegend { get; }
	}
}
