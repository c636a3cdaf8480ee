/*
 * Code-behind for the table tab's split grid, with two splitter handlers that expect splitViewGrid
 * to have three rows and three columns, the panes at indexes 0 and 2. While a splitter is dragged,
 * DragDelta keeps the smaller pane at no less than a tenth of the larger one. When the drag ends,
 * DragCompleted copies the pane sizes into AltSpliceTableTabVM so its OnSave can save them.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace TACViewerLibrary.AltSplice
{
    /// <summary>
    /// Interaction logic for AltSpliceTableTabView.xaml
    /// </summary>
    public partial class AltSpliceTableTabView : UserControl
    {
        public AltSpliceTableTabView()
        {
            InitializeComponent();
        }

        private void GridSplitter_DragCompleted(object sender, DragCompletedEventArgs e)
        {
            // Copies sizes only when the grid has the expected 3x3 layout and the DataContext is
            // the tab view model; otherwise the drag result is not stored.
            var vm = DataContext as AltSpliceTableTabVM;
            if (splitViewGrid != null && splitViewGrid.RowDefinitions.Count == 3 && splitViewGrid.ColumnDefinitions.Count == 3 && vm != null)
            {
                vm.Row1Height = splitViewGrid.RowDefinitions[0].Height;
                vm.Row2Height = splitViewGrid.RowDefinitions[2].Height;
                vm.Col1Width = splitViewGrid.ColumnDefinitions[0].Width;
                vm.Col2Width = splitViewGrid.ColumnDefinitions[2].Width;
            }
        }
        private void GridSplitter_DragDelta(object sender, DragDeltaEventArgs e)
        {
            if (splitViewGrid != null && splitViewGrid.RowDefinitions.Count == 3 && splitViewGrid.ColumnDefinitions.Count == 3)
            {
                var row1Def = splitViewGrid.RowDefinitions[0];
                var row2Def = splitViewGrid.RowDefinitions[2];
                var col1Def = splitViewGrid.ColumnDefinitions[0];
                var col2Def = splitViewGrid.ColumnDefinitions[2];
                // Only star-sized panes are limited; if any of the four is sized in pixels or
                // Auto, the drag passes through unchanged.
                if (!row1Def.Height.IsStar || !row2Def.Height.IsStar || !col1Def.Width.IsStar || !col2Def.Width.IsStar) return;

                // Swaps the references so row1Def is always the smaller pane, whichever side it is
                // on.
                if (row1Def.Height.Value > row2Def.Height.Value)
                {
                    var tmp = row2Def;
                    row2Def = row1Def;
                    row1Def = tmp;
                }
                // Example: heights of 0.05* and 1* give a ratio of 0.05, below 0.1, so they are
                // reset to 0.1* and 1.0*. The smaller side stays smaller, and the event is marked
                // handled.
                if (row1Def.Height.Value / row2Def.Height.Value < 0.1)
                {
                    row1Def.Height = new GridLength(0.1, GridUnitType.Star);
                    row2Def.Height = new GridLength(1.0, GridUnitType.Star);
                    e.Handled = true;
                }

                // Same swap and ten-percent limit for the columns, checked separately, so one
                // delta can reset both the rows and the columns.
                if (col1Def.Width.Value > col2Def.Width.Value)
                {
                    var tmp = col2Def;
                    col2Def = col1Def;
                    col1Def = tmp;
                }
                if (col1Def.Width.Value / col2Def.Width.Value < 0.1)
                {
                    col1Def.Width = new GridLength(0.1, GridUnitType.Star);
                    col2Def.Width = new GridLength(1.0, GridUnitType.Star);
                    e.Handled = true;
                }
            }
        }
    }
}
