/*
 * Tooltip for a pathway data node that lists per-row ID, fold change and p-value for one gene
 * symbol. The symbol is stored in the title block at construction, and the table is filled from
 * the results index each time the tooltip opens and emptied when it closes, so every open shows
 * current data.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using TACLibrary;

namespace TACViewerLibrary.Graph.WikiPathways.Plugins {
    /// <summary>
    /// Interaction logic for DataNodeToolTip.xaml
    /// </summary>
    internal partial class DataNodeToolTip : ToolTip {
        private readonly AnalisysResultsTableIndex _index;

        public DataNodeToolTip (AnalisysResultsTableIndex index, string geneSymbol)  {
            InitializeComponent();
            _index = index;
            TitleTextBlock.Text = geneSymbol;
        }

        protected override void OnOpened(RoutedEventArgs e)
        {
            // The named parts come from the XAML. If any part or the index is missing, the tooltip
            // opens without data instead of throwing.
            if (TitleTextBlock == null ||
                _index == null ||
                DataTable == null ||
                DataRowGroup == null)
            {
                return;
            }

            // The title text doubles as the lookup key, so changing it changes which gene is
            // shown.
            var geneSymbol = TitleTextBlock.Text;
            var gene = _index.GetPassedGeneData(geneSymbol);

            // Clears rows left over from a previous open in case OnClosed was not reached.
            if (DataRowGroup.Rows.Count > 0)
            {
                DataRowGroup.Rows.Clear();
            }

            if (gene != null)
            {
                foreach (var rowData in gene.Rows)
                {
                    AddRow(rowData);
                }
            }

            // With no matching gene or no rows, the table is collapsed so only the title shows.
            DataTable.Visibility = DataRowGroup.Rows.Count > 0 ? Visibility.Visible : Visibility.Collapsed;
            base.OnOpened(e);
        }

        protected override void OnClosed(RoutedEventArgs e)
        {
            if (DataRowGroup == null)
            {
                return;
            }

            if (DataRowGroup.Rows.Count > 0)
            {
                DataRowGroup.Rows.Clear();
            }

            base.OnClosed(e);
        }

        private void AddRow(PathwayRowData rowData)
        {
            var row = new TableRow();
            // Only the first cell draws a left border, and every cell draws right and bottom.
            // Adjacent cells therefore share one line instead of doubling it.
            AddCell(row, rowData.Row.ID, new Thickness(1, 0, 1, 1));
            AddCell(row, rowData.FoldChange.ToString("F2"), new Thickness(0, 0, 1, 1));
            AddCell(row, Utils.PValueToString(rowData.PValue), new Thickness(0, 0, 1, 1));
            DataRowGroup.Rows.Add(row);
        }

        private static void AddCell(TableRow row, string text, Thickness borderThickness)
        {
            row.Cells.Add(new TableCell(new Paragraph(new Run(text))) { Padding = new Thickness(1), BorderBrush = Brushes.Black, BorderThickness = borderThickness });
        }
    }
}
