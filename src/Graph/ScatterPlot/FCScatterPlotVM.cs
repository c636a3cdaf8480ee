/*
 * Builds a scatter plot for the current contrast from two fold-change columns of the shared table.
 * The G1Key column is Y and the G2Key column is X. Initialize resolves both columns. When
 * IsGraphColumnsValid accepts them, it sets labels, log2 retrievers, an auto-scaled range and a
 * fold_change colour column. Otherwise it clears all of these. Every call ends by incrementing
 * RefreshFlag.
 */
using System.Linq;
using System.Windows;
using TACLibrary;
using TACLibrary.Config;
using TACResources.Graph;
using TACResources.Helpers;
using TACResources.Table;

namespace TACViewerLibrary.Graph.ScatterPlot
{
    public class FCScatterPlotVM : ContrastScatterPlotVM
    {
        /// <summary>
        /// Passes no column keys to the base, because Initialize picks both columns itself by
        /// contrast index and key.
        /// </summary>
        public FCScatterPlotVM(TACResult tacResult, TableVM table, ViewerSetting settings) : base(tacResult, "Scatter Plot", table, null, null, settings, new DefaultGraphOptions
        {
            GraphShape = GraphShape.Rectangle,
            LabelSize = 5,
            NumOfTicksX = 11,
            NumOfTicksY = 11,
            ShowGridX = true,
            ShowGridY = true,
            ShowLegend = false
        })
        {
            ShowColorBy = false;
            ShowShapeBy = false;
            // X and Y are auto-scaled together, since both come from fold-change columns of the
            // same contrast.
            AutoScaleXandYTogether = true;
        }

        public override void Initialize()
        {
            if (CurrentContrast != null)
            {
                ColumnY = Table.AllColumns.FirstOrDefault(c => (c.ColumnID.ContrastIndex == CurrentContrast.ContrastIndex) &&
                                                          (c.ColumnID.ColumnKey == ColumnKeys_Analysis.SubContrast_FoldChange.G1Key));
                ColumnX = Table.AllColumns.FirstOrDefault(c => (c.ColumnID.ContrastIndex == CurrentContrast.ContrastIndex) &&
                                                          (c.ColumnID.ColumnKey == ColumnKeys_Analysis.SubContrast_FoldChange.G2Key));
                // The lines below read ColumnName and value retrievers of both columns, so they
                // run only after IsGraphColumnsValid has accepted them.
                IsGraphValid = IsGraphColumnsValid();
                if (IsGraphValid)
                {
                    LabelY = ColumnY.ColumnName;
                    LabelX = ColumnX.ColumnName;
                    GraphTitle = LabelY + " vs " + LabelX;
                    YRetriever = new Log2Retriever(ColumnY.GetFloatValueRetriever());
                    XRetriever = new Log2Retriever(ColumnX.GetFloatValueRetriever());
                    GraphRange rangeX, rangeY;
					GetAutoScaleRange(out rangeX, out rangeY);
					SetRange(rangeX, rangeY, true);
                    // Points are coloured by the contrast's fold_change column, which is looked up
                    // separately from the two axis columns.
                    ColorPicker.ColorColumn = Table.AllColumns.FirstOrDefault(c => (c.ColumnID.ColumnKey == "fold_change") &&
                                                          (c.ColumnID.ContrastIndex == CurrentContrast.ContrastIndex));
                }
            }
            else
            {
                ColumnX = ColumnY = null;
                IsGraphValid = false;
            }

            // Also reached when a contrast exists but its columns are rejected, so labels,
            // retrievers and colour column left from an earlier contrast are cleared.
            if (!IsGraphValid)
            {
                LabelX = LabelY = GraphTitle = null;
                YRetriever = XRetriever = null;
                ColorPicker.ColorColumn = null;
            }

            RefreshFlag++;
        }

        public override GraphType GraphType => GraphType.FCScatterPlot;
        protected override FrameworkElement CreateNewView() { return new FCScatterPlotView(); }
    }
}
