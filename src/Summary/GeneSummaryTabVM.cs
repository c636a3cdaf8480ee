/*
 * Fills the contrast summary with gene counts for the current contrast. GetSummaryData walks every
 * row of the full table, buckets rows by the Group column when the table has one, and counts each
 * bucket through UpdateCounts using the contrast's fold_change column. AddContentsToDoc then
 * writes overall totals and percentages. With more than one group it adds up and down pie charts
 * split by group, a per-group table and one up/down/no-change chart per group. With a single group
 * it adds only that group's untitled chart.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Documents;
using TACLibrary;
using TACLibrary.Table;
using TACResources;
using TACResources.Table;

namespace TACViewerLibrary.Summary
{
    public class GeneSummaryTabVM : ContrastSummaryTabVM
    {
        public GeneSummaryTabVM(TACResult tacResult, TableVM table, ContrastSelectionVM contrastSelection)
            : base(tacResult, table, contrastSelection)
        {

        }

        /// <summary>
        /// Nothing is added when the contrast has no fold_change column.
        /// </summary>
        protected override void AddContentsToDoc(FlowDocument doc, ContrastVM currentContrast)
        {
            var summaryData = GetSummaryData(currentContrast);
            if (summaryData == null)
                return;

            #region Summary counts
            int total_count = 0, up_count = 0, down_count = 0;

            foreach (GeneGroupSummaryData group in summaryData.Groups)
            {
                // The figure labelled as passed filter is Up + Down, so filter-passing rows with a
                // fold change between -1 and 1 are left out of it.
                total_count += group.Up + group.Down;
                up_count += group.Up;
                down_count += group.Down;
            }
            
            AddParagraph(doc, 0, "Total number of genes: " + _table.FullCollection.Length, underline: true, fontSize: 14);
            // The first percentage is relative to all rows, the next two relative to total_count.
            // For example, 1000 rows with 50 up and 30 down give 80 (8%), then 62.5% and 37.5%.
            AddParagraph(doc, 1, DOT + string.Format("Genes passed filter criteria: {0} ({1})", total_count, GetPercentageString(total_count, _table.FullCollection.Length)));
            AddParagraph(doc, 2, DOT + string.Format("Up-Regulated: {0} ({1})", up_count, GetPercentageString(up_count, total_count)));
            AddParagraph(doc, 2, DOT + string.Format("Down-Regulated: {0} ({1})", down_count, GetPercentageString(down_count, total_count)));
            #endregion

            List<Graph.PieChart.PieChartVM> pieCharts = new List<Graph.PieChart.PieChartVM>();

            if (summaryData.HasGroups)
            {
                AddLineBreak(doc);
                // Insert pie chart for groups
                if (up_count > 0)
                {
                    List<Graph.PieChart.PieSliceVM> slices = new List<Graph.PieChart.PieSliceVM>(summaryData.Groups.Count);

                    for (int i = 0; i < summaryData.Groups.Count; i++)
                    {
                        GeneGroupSummaryData group = summaryData.Groups[i];
                        // Slice colour is picked by group index, and the down chart below uses the
                        // same indices, so a group keeps one colour in both charts.
                        slices.Add(new Graph.PieChart.PieSliceVM(group.Name, group.Up, ResourceUtils.IndexToColor2(i)));
                    }

                    pieCharts.Add(new Graph.PieChart.PieChartVM(string.Format("Up-Regulated ({0})", up_count), slices, 80));
                }

                if (down_count > 0)
                {
                    List<Graph.PieChart.PieSliceVM> slices = new List<Graph.PieChart.PieSliceVM>(summaryData.Groups.Count);

                    for (int i = 0; i < summaryData.Groups.Count; i++)
                    {
                        GeneGroupSummaryData group = summaryData.Groups[i];
                        slices.Add(new Graph.PieChart.PieSliceVM(group.Name, group.Down, ResourceUtils.IndexToColor2(i)));
                    }

                    pieCharts.Add(new Graph.PieChart.PieChartVM(string.Format("Down-Regulated ({0})", down_count), slices, 80));
                }

                AddPieCharts(doc, pieCharts);
            }

            // Insert pie charts for total number of genes per group
            pieCharts = new List<Graph.PieChart.PieChartVM>();
            // The earlier charts are already in the document, so the new list collects the
            // per-group charts for a separate paragraph.
            if (summaryData.HasGroups)
            {
                List<string[]> rows = new List<string[]>();
                
                rows.Add(new string[] { "Group", "Total", "Passed Filter", "Up-Regulated", "Down-Regulated" });
                    
                foreach (GeneGroupSummaryData group in summaryData.Groups)
                {
                    // Groups arrive sorted by Up + Down, largest first, so the table rows and
                    // per-group charts follow that order.
                    rows.Add(new string[] { group.Name, group.Total.ToString(), (group.Up + group.Down).ToString(), group.Up.ToString(), group.Down.ToString() });
                    pieCharts.Add(CreatePieChartFromGroup(string.Format("{0} ({1})", group.Name, group.Total), group));
                }

                AddTable(doc, rows, true, new bool[] { false, true, true, true, true, true });
            }
            else
            {
                var group = summaryData.Groups.FirstOrDefault();
                if (group != null)
                    pieCharts.Add(CreatePieChartFromGroup(null, group));
            }

            AddPieCharts(doc, pieCharts);
        }

        /// <summary>
        /// The No Change slice is Total - Up - Down, which also includes rows that failed the
        /// filter; 200 rows with 10 up and 5 down leave 185.
        /// </summary>
        private Graph.PieChart.PieChartVM CreatePieChartFromGroup(string title, GeneGroupSummaryData group)
        {
            List<Graph.PieChart.PieSliceVM> slices = new List<Graph.PieChart.PieSliceVM>(3);
            slices.Add(new Graph.PieChart.PieSliceVM("Up", group.Up, System.Windows.Media.Colors.Red));
            slices.Add(new Graph.PieChart.PieSliceVM("Down", group.Down, System.Windows.Media.Colors.Green));
            slices.Add(new Graph.PieChart.PieSliceVM("No Change", (group.Total - group.Up - group.Down), System.Windows.Media.Colors.DarkGray));
            return new Graph.PieChart.PieChartVM(title, slices, 70);
        }

        /// <summary>
        /// Returns null when the contrast has no fold_change column. With a Group column, rows
        /// whose group value is null or empty are pooled under "Other", and groups are listed in
        /// the order first seen. Without one, all rows form a single group with a null name.
        /// Finally, groups are sorted by Up + Down, descending.
        /// </summary>
        private GeneSummaryData GetSummaryData(ContrastVM currentContrast)
        {
            ITableColumn<string> groupSummaryCol = _table.TableAccessor.TryGetColumn<string>(new ColumnIdentifier("Group", null), currentContrast.Inverse);
            ITableColumn<float> fcCol = _table.TableAccessor.TryGetColumn<float>(new ColumnIdentifier("fold_change", currentContrast.ContrastIndex), currentContrast.Inverse);

            if (fcCol == null)
                return null;

            GeneSummaryData data = new GeneSummaryData();

            if (groupSummaryCol != null)
            {
                Dictionary<string, GeneGroupSummaryData> dict = new Dictionary<string, GeneGroupSummaryData>();
                
                foreach (RowVM row in _table.FullCollection)
                {
                    string group = groupSummaryCol.GetValue(row.RowIndex, (string)null);
                    if (string.IsNullOrEmpty(group))
                        group = "Other";

                    GeneGroupSummaryData summary;
                    if (!dict.TryGetValue(group, out summary))
                    {
                        summary = new GeneGroupSummaryData(group);
                        data.Groups.Add(summary);
                        dict[group] = summary;
                    }

                    UpdateCounts(summary, row, fcCol);
                }
            }
            else
            {
                GeneGroupSummaryData summary = new GeneGroupSummaryData(null);

                foreach (RowVM row in _table.FullCollection)
                {
                    UpdateCounts(summary, row, fcCol);
                }

                data.Groups.Add(summary);
            }
            
            data.Groups = data.Groups.OrderByDescending(g => g.Up + g.Down).ToList();
            return data;
        }

        /// <summary>
        /// Every row adds to Total. Only rows that passed the filter and have a fold change value
        /// can count as Up (at least 1) or Down (at most -1): 1.0 counts as up, 0.5 as neither, and
        /// -2 as down.
        /// </summary>
        private void UpdateCounts(GeneGroupSummaryData group, RowVM row, ITableColumn<float> fcCol)
        {
            group.Total++;

            if (row.PassedFilter)
            {
                if (fcCol.TryGetValue(row.RowIndex, out float fc))
                {
                    if (fc >= +1)
                        group.Up++;
                    else if (fc <= -1)
                        group.Down++;
                }
            }
        }
    }
}
