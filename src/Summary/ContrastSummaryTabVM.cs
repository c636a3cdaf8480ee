/*
 * Base for summary tabs that describe the currently selected contrast of a table. It listens for
 * changes to the table's row collection and to its contrast, and marks the cached document dirty
 * on each, except for sort-only collection changes. OnCreateDocument writes a header with the
 * contrast name and per-subgroup sample counts, then any active column filters, then what the
 * subclass adds in AddContentsToDoc. Disposing unhooks both events and drops the table, after
 * which no document is built.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using TACLibrary;
using TACResources.Table;

namespace TACViewerLibrary.Summary
{
    public abstract class ContrastSummaryTabVM : BaseSummaryTabVM
    {
        protected readonly TACResult _tacResult;
        protected TableVM _table;

        public ContrastSelectionVM ContrastSelection { get; private set; }

        public ContrastSummaryTabVM(TACResult tacResult, TableVM table, ContrastSelectionVM contrastSelection) : base("Summary")
        {
            _tacResult = tacResult;
            ContrastSelection = contrastSelection;

            _table = table;
            // OnDispose removes these subscriptions; while they stay attached, the table holds a
            // reference to this tab.
            _table.Collection.CollectionChanged += Table_CollectionChanged;
            _table.CurrentContrastChanged += Table_CurrentContrastChanged;
        }

        private void Table_CurrentContrastChanged(object sender, EventArgs e)
        {
            MarkAsDirty();
        }

        private void Table_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            // Reordering rows changes none of the figures shown, so sort-only changes keep the
            // cached document.
            if (!RowCollection.IsSortingOnly(sender))
                MarkAsDirty();
        }

        protected override FrameworkElement CreateNewView() => new ContrastSummaryTabView();

        /// <summary>
        /// Starts a document with the contrast name as a 16-point bold underlined title, then one
        /// bullet line listing every subgroup, such as "• A: 3 samples, B: 4 samples", then a blank
        /// line.
        /// </summary>
        protected FlowDocument CreateDoc(ContrastVM currentContrast)
        {
            FlowDocument doc = new FlowDocument();
            AddParagraph(doc, 0, currentContrast.ContrastName, bold: true, underline: true, fontSize: 16);

            string[] groupSampleCountStrings = new string[currentContrast.SubGroupCount];
            for (int i = 0; i < groupSampleCountStrings.Length; i++)
                groupSampleCountStrings[i] = string.Format("{0}: {1} samples", currentContrast.GetSubGroupName(i), currentContrast.GetSubGroupIndices(i).Length);

            string sampleString = DOT + string.Join(", ", groupSampleCountStrings);
            AddParagraph(doc, 1, sampleString);
            AddLineBreak(doc);
            return doc;
        }

        /// <summary>
        /// Adds this section only when at least one column has filters, with one bullet per
        /// filtered column in column order.
        /// </summary>
        protected void AddFilterCriteria(FlowDocument doc)
        {
            if (_table.AllColumns.Any(c => c.Filters.Count > 0))
            {
                AddParagraph(doc, 0, "Filter criteria:", underline: true, fontSize: 14);
                foreach (ColumnVM col in _table.AllColumns)
                {
                    if (col.Filters.Count == 0)
                        continue;

                    AddParagraph(doc, 1, DOT + string.Format("{0}: {1}", col.ColumnName, GetFilterString(col)));
                }
                AddLineBreak(doc);
            }
        }

        protected override FlowDocument OnCreateDocument()
        {
            // Returns null when disposed, when the table has been released, or when no contrast is
            // selected, and LoadDocument then hands back null.
            if (Disposed || _table == null)
                return null;

            ContrastVM currentContrast = ContrastSelection.CurrentContrast;
            if (currentContrast == null)
                return null;

            FlowDocument doc = CreateDoc(currentContrast);

            AddFilterCriteria(doc);
            AddContentsToDoc(doc, currentContrast);

            return doc;
        }

        protected abstract void AddContentsToDoc(FlowDocument doc, ContrastVM currentContrast);

        /// <summary>
        /// All charts go into one paragraph as inline elements, so they sit next to each other and
        /// wrap like text.
        /// </summary>
        protected void AddPieCharts(FlowDocument doc, List<Graph.PieChart.PieChartVM> pieCharts)
        {
            if (pieCharts == null || pieCharts.Count == 0)
                return;

            Paragraph parent = CreateParagraph(0);

            foreach (Graph.PieChart.PieChartVM pieChart in pieCharts)
                parent.Inlines.Add(CreatePieChartContainer(pieChart));

            doc.Blocks.Add(parent);
        }

        protected InlineUIContainer CreatePieChartContainer(Graph.PieChart.PieChartVM piechart)
        {
            var bitmap = piechart.CreateImage();
            Image container = new Image()
            {
                Width = bitmap.Width,
                Height = bitmap.Height,
                Source = bitmap,
            };

            return new InlineUIContainer(container);
        }

        /// <summary>
        /// Describes a column's filters, skipping invalid ones and any filter that is neither a
        /// string nor a number filter. List-style string filters show only their mode in
        /// parentheses, other string filters show the mode and the quoted text, and number filters
        /// show mode and value. The lowercased FilterMode name joins the pieces, so a mode named
        /// And gives "x and y"; if every filter is skipped, the result is empty.
        /// </summary>
        private string GetFilterString(ColumnVM col)
        {
            List<string> filters = new List<string>(col.Filters.Count);

            foreach (FilterVM filter in col.Filters)
            {
                if (!filter.IsValid)
                    continue;

                if (filter is StringFilterVM sfilter)
                {
                    if (sfilter.IsListFilter())
                        filters.Add($"({sfilter.SelectedMode})");
                    else
                        filters.Add($"{sfilter.SelectedMode} \"{sfilter.FilterString}\"");
                }
                else if (filter is NumberFilterVM)
                {
                    filters.Add($"{filter.SelectedMode} {filter.FilterString}");
                }
            }

            return string.Join(" " + col.FilterMode.ToString().ToLower() + " ", filters);
        }

        protected override void OnDispose()
        {
            if (_table != null)
            {
                _table.CurrentContrastChanged -= Table_CurrentContrastChanged;
                _table.Collection.CollectionChanged -= Table_CollectionChanged;
                _table = null;
            }

            base.OnDispose();
        }
    }
}
