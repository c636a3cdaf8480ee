/*
 * Draws a strip of coloured cells, one per column, in the leaf order given by Data.ColLeaves.
 * ColorByBrushes and ColorByValues are indexed by original column, so each screen position i is
 * mapped through ColLeaves before the lookup. Moving the mouse shows the value under the cursor in
 * a tooltip that follows the pointer. A mouse-up passes the clicked screen column to the
 * ClusteringPlotVM found in DataContext.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using System.Windows.Media;
using TACLibrary;

namespace TACViewerLibrary.Graph.ClusteringPlot
{
    public class ColumnColorByControl : ClusteringControlBase
    {
        public static readonly DependencyProperty ColorByBrushesProperty = DependencyProperty.Register("ColorByBrushes", typeof(Brush[]), typeof(ColumnColorByControl), 
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender));

        public static readonly DependencyProperty ColorByValuesProperty = DependencyProperty.Register("ColorByValues", typeof(string[]), typeof(ColumnColorByControl),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender));

        public Brush[] ColorByBrushes
        {
            get { return (Brush[])GetValue(ColorByBrushesProperty); }
            set { SetValue(ColorByBrushesProperty, value); }
        }

        /// <summary>
        /// 整个Table所有数据绑定的ColorByValue
        /// </summary>
        public string[] ColorByValues
        {
            get { return (string[])GetValue(ColorByValuesProperty); }
            set { SetValue(ColorByValuesProperty, value); }
        }


        private ToolTip _tooltip;

        public ColumnColorByControl()
        {
            // A single tooltip is created and reused; Relative placement against this control lets
            // OnMouseMove position it by pointer coordinates.
            _tooltip = new ToolTip();
            _tooltip.Placement = System.Windows.Controls.Primitives.PlacementMode.Relative;
            _tooltip.PlacementTarget = this;
            ToolTip = _tooltip;
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            double width = ActualWidth;

            var data = Data;
            var values = ColorByValues;
            string value = null;
            var p = e.GetPosition(this);
            // There must be one value per column so the index taken from ColLeaves stays inside
            // the array; otherwise the tooltip content is set to null.
            if (width >= 0 && data != null && values != null && values.Length == data.ColCount)
            {
                double itemWidth = width / data.ColCount;
                if (itemWidth > 0)
                {
                    // Converts pointer X to a screen column by truncation; with 200 pixels and 8
                    // columns, X = 130 gives 130 / 25 = 5.2, so column 5.
                    int i = (int)(p.X / itemWidth);
                    if (i >= 0 && i < data.ColLeaves.Length)
                    {
                        value = values[data.ColLeaves[i]];
                    }
                }
            }

            _tooltip.Content = value;
            if (_tooltip.IsEnabled)
            {
                _tooltip.HorizontalOffset = p.X + 6;
                _tooltip.VerticalOffset = p.Y + 20;
            }
            base.OnMouseMove(e);
        }

        protected override void OnMouseUp(MouseButtonEventArgs e)
        {
            double width = ActualWidth;

            var data = Data;
            var vm = DataContext as ClusteringPlotVM;
            if (width >= 0 && data != null && data.ColCount > 0 && vm != null && vm.SampleTable != null)
            {
                double itemWidth = width / data.ColCount;
                if (itemWidth > 0)
                {
                    var p = e.GetPosition(this);
                    int i = (int)(p.X / itemWidth);
                    // Row index -1 marks a click on a column only, and i is the screen position,
                    // not mapped through ColLeaves.
                    vm.OnItemClicked(-1, i);
                }
                // The event is marked handled whenever the click belongs to a usable plot, even if
                // no column index was computed.
                e.Handled = true;
            }

            base.OnMouseUp(e);
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            double actualWidth = ActualWidth;
            double actualHeight = ActualHeight;
            var data = Data;
            string[] values = ColorByValues;
            var brushes = ColorByBrushes;
            // Height must exceed one pixel because each cell is drawn one pixel shorter than the
            // control, and both arrays must have one entry per column.
            if (actualWidth <= 0 || actualHeight <= 1 || data == null || values == null || brushes == null || values.Length != data.ColCount || brushes.Length != data.ColCount)
                return;

            double itemWidth = actualWidth / values.Length;
            if (itemWidth <= 0)
                return;

            for (int i = 0; i < data.ColCount; i++)
            {
                var brush = brushes[data.ColLeaves[i]];
                // Left edges are rounded and widths rounded up, so neighbouring cells meet without
                // gaps.
                var rect = new Rect(Math.Round(itemWidth * i), 0, Math.Ceiling(itemWidth), Math.Floor(actualHeight - 1));
                // The last cell is trimmed to the rounded control width so rounding up cannot
                // spill past the right edge, keeping a width of at least 1.
                if (i == data.ColCount - 1)
                {
                    double actualWidth_int = (double)Math.Round(actualWidth);
                    if (rect.Right > actualWidth_int)
                        rect = new Rect(rect.X, rect.Y, Math.Max(1, actualWidth_int - rect.X), rect.Height);
                }
                drawingContext.DrawRectangle(brush, null, rect);
            }
        }
    }
}
