/*
 * Scatter plot of two columns named by the caller's column keys. X and Y are auto-scaled together,
 * and both ranges pass through GraphHelper.CapRange with 0. Initialize lets the base set up the
 * graph first. It then colours points by the current contrast's fold_change column, or clears the
 * colour column when there is no contrast.
 */
using System.Linq;
using System.Windows;
using TACLibrary;
using TACLibrary.Config;
using TACResources.Graph;
using TACResources.Helpers;
using TACResources.Table;
using static TACLibrary.FeatureAnnotationConst;

namespace TACViewerLibrary.Graph.ScatterPlot
{
    public class SignalScatterPlotVM : ContrastScatterPlotVM
    {
        public SignalScatterPlotVM(TACResult tacResult, TableVM table, string colKeyX, string colKeyY, ViewerSetting settings) : base(tacResult, "Scatter Plot", table, colKeyX, colKeyY, settings,
                                new DefaultGraphOptions
                                {
							        GraphShape = GraphShape.Rectangle,
									LabelSize = 5,
									ShowGridX = true,
									ShowGridY = true,
									NumOfTicksX = 11,
									NumOfTicksY = 11,
									ShowLegend = false
								})
        {
			ShowColorBy = false;
			ShowShapeBy = false;
			AutoScaleXandYTogether = true;
		}

		public override void Initialize()
        {
			// Runs first, so the colour column chosen below is what remains after the base has
			// initialized.
			base.Initialize();
			if (CurrentContrast != null)
				ColorPicker.ColorColumn = Table.AllColumns.FirstOrDefault(c => (c.ColumnID.ColumnKey == "fold_change") &&
									  (c.ColumnID.ContrastIndex == CurrentContrast.ContrastIndex));
			else
				ColorPicker.ColorColumn = null;
		}

        protected override void GetAutoScaleRange(out GraphRange rangeX, out GraphRange rangeY)
        {
            base.GetAutoScaleRange(out rangeX, out rangeY);
            // Both axes are capped here, unlike the volcano plot, where only Y is.
            rangeX = GraphHelper.CapRange(rangeX, 0);
            rangeY = GraphHelper.CapRange(rangeY, 0);
        }

        public override GraphType GraphType => GraphType.SignalScatterPlot;
    }
}
