/*
 * Collects the starting scale and display settings for a graph. The constructor fills fixed
 * defaults, and GetGraphOptions lays a TACPlot's stored values over them. A plot field that is
 * null keeps its default. Label size and tick counts are also skipped when zero or negative, and
 * an axis range is taken only when GraphRange.Parse succeeds on it. ScaleSettingVM later reads
 * AutoScale, the grid flags and the custom ranges from such an instance to restore defaults.
 */
using TACLibrary.Config;
using TACResources.Graph;

namespace TACViewerLibrary.Graph
{
    public class DefaultGraphOptions
    {
        public GraphRange CustomRangeX { get; set; }
        public GraphRange CustomRangeY { get; set; }
        public GraphShape GraphShape { get; set; }
        public int LabelSize { get; set; }
        public int NumOfTicksX { get; set; }
        public int NumOfTicksY { get; set; }
        public bool ShowGridX { get; set; }
        public bool ShowGridY { get; set; }
        public bool AutoScale { get; set; }
        public bool ShowFilteredOnly { get; set; }
        public bool ShowLegend { get; set; }

        public DefaultGraphOptions()
        {
            CustomRangeX = GraphRange.Default;
            CustomRangeY = GraphRange.Default;
            GraphShape = GraphShape.Round;
            LabelSize = 10;
            NumOfTicksX = 5;
            NumOfTicksY = 5;
            ShowGridX = false;
            ShowGridY = false;
            AutoScale = true;
            ShowFilteredOnly = false;
            ShowLegend = true;
        }

        public static DefaultGraphOptions GetGraphOptions(TACPlot plot)
        {
            var ret = new DefaultGraphOptions();

            GraphRange range;
            if (plot.LabelSize != null && plot.LabelSize > 0) ret.LabelSize = plot.LabelSize.Value;
            // The one out variable serves both axes; an axis keeps GraphRange.Default whenever
            // Parse returns false for its text.
            if (GraphRange.Parse(plot.RangeX, out range)) ret.CustomRangeX = range;
            if (GraphRange.Parse(plot.RangeY, out range)) ret.CustomRangeY = range;
            if (plot.NumOfTicksX != null && plot.NumOfTicksX.Value > 0) ret.NumOfTicksX = plot.NumOfTicksX.Value;
            if (plot.NumOfTicksY != null && plot.NumOfTicksY.Value > 0) ret.NumOfTicksY = plot.NumOfTicksY.Value;
            if (plot.ShowGridX != null) ret.ShowGridX = plot.ShowGridX.Value;
            if (plot.ShowGridY != null) ret.ShowGridY = plot.ShowGridY.Value;
            if (plot.AutoScale != null) ret.AutoScale = plot.AutoScale.Value;

            if (plot.ShowFilteredOnly != null) ret.ShowFilteredOnly = plot.ShowFilteredOnly.Value;
            if (plot.ShowLegend != null) ret.ShowLegend = plot.ShowLegend.Value;

            return ret;
        }
    }
}
