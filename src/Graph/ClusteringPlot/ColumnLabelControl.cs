/*
 * Draws one label per column and handles hover and click over them. Labels are reordered through
 * ColLeaves, so position n shows the label of leaf n, while selection is read per display position
 * from the data. OnRender first paints selection backgrounds, then tries horizontal text at sizes
 * 12 down to 9. If the label with the most characters fits at none of them, it falls back to
 * upward-reading rotated text, using the largest size from the constructor's table whose height
 * fits the column width. OnMouseMove shows the hovered label in a tooltip, and OnMouseUp reports
 * the clicked column to the view model.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using TACResources.Table;

namespace TACViewerLibrary.Graph.ClusteringPlot
{
    /// <summary>
    /// A control that draws labels for columns.
    /// </summary>
    public class ColumnLabelControl : ClusteringControlBase
    {
        /// <summary>
        /// Column label property
        /// </summary>
        public static readonly DependencyProperty ColumnLabelsProperty = DependencyProperty.Register(nameof(ColumnLabels), typeof(string[]), typeof(ColumnLabelControl), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender));


        /// <summary>
        /// Array of font size data indexed by font size.
        /// </summary>
        private readonly Tuple<double, int>[] _fontSizeList;

        /// <summary>
        /// Typeface for labels
        /// </summary>
        private readonly Typeface _typeface;

        /// <summary>
        /// Tooltip.
        /// </summary>
        private ToolTip _tooltip;


        /// <summary>
        /// Construtor.
        /// </summary>
        public ColumnLabelControl()
        {
            // The typeface is built once from the control's font properties at construction, so
            // later changes to those properties affect neither the labels nor the measured
            // heights.
            _typeface = new Typeface(FontFamily, FontStyle, FontWeight, FontStretch);

            // Compute font size for different column cell width
            _fontSizeList = new Tuple<double, int>[7];
            int fontSize = 12; // Max font size
            CultureInfo culture = CultureInfo.CurrentUICulture;
            // Fills seven entries from size 12 down to 6, each pairing the measured height of a
            // fixed sample string with its size. The largest-first order is what lets the
            // rotated-label search in OnRender stop at the biggest size that fits.
            for (int i = 0; i < _fontSizeList.Length; i++)
            {
                FormattedText text = GetText("SAMPLE_TEXT", culture, fontSize, Brushes.Black);
                _fontSizeList[i] = new Tuple<double, int>(text.Height, fontSize);
                fontSize--;
            }

            // Create tooltip.
            _tooltip = new ToolTip();
            // Relative placement makes the offsets set in OnMouseMove count from the control's
            // top-left corner.
            _tooltip.Placement = PlacementMode.Relative;
            _tooltip.PlacementTarget = this;
            ToolTip = _tooltip;
        }


        /// <summary>
        /// Get formatted text using the given parameters.
        /// </summary>
        /// <param name="s">Input text.</param>
        /// <param name="culture">Culture info.</param>
        /// <param name="fontSize">Font size.</param>
        /// <param name="brush">Text brush.</param>
        private FormattedText GetText(string s, CultureInfo culture, int fontSize, Brush brush)
        {
            return new FormattedText(s, culture, FlowDirection.LeftToRight, _typeface, fontSize, brush, null, TextFormattingMode.Display)
            {
                MaxLineCount = 1,
                Trimming = TextTrimming.CharacterEllipsis
            };
        }


        /// <summary>
        /// Handler for mouse move event.
        /// </summary>
        /// <param name="e">Event information.</param>
        protected override void OnMouseMove(MouseEventArgs e)
        {
            double actualWidth = ActualWidth;
            HierarchicalClusteringData data = Data;
            string[] labels = ColumnLabels;

            string s = null;
            Point pt = e.GetPosition(this);
            // The tooltip needs exactly one label per column; otherwise s stays null and the
            // tooltip content is cleared.
            if (actualWidth >= 0 && data != null && labels != null && labels.Length == data.ColCount)
            {
                double itemWidth = actualWidth / data.ColCount;
                if (itemWidth > 0)
                {
                    // Truncating X by the column width gives the display position; with 5 columns
                    // over 500 pixels, X 249.9 gives column 2. Positions past the last leaf yield
                    // no label.
                    int colIndex = (int)(pt.X / itemWidth);
                    if (colIndex >= 0 && colIndex < data.ColLeaves.Length)
                    {
                        // ColLeaves maps a display position to an index into ColumnLabels, so the
                        // tooltip shows the same text that column draws.
                        s = labels[data.ColLeaves[colIndex]];
                    }
                }
            }

            _tooltip.Content = s;
            // The offsets only follow the mouse while the tooltip is enabled; the content is set
            // either way.
            if (_tooltip.IsEnabled)
            {
                _tooltip.HorizontalOffset = pt.X + 6;
                _tooltip.VerticalOffset = pt.Y + 20;
            }

            base.OnMouseMove(e);
        }


        /// <summary>
        /// Handler for on mouse up event.
        /// </summary>
        /// <param name="e">Event information.</param>
        protected override void OnMouseUp(MouseButtonEventArgs e)
        {
            double actualWidth = ActualWidth;
            HierarchicalClusteringData data = Data;
            ClusteringPlotVM vm = DataContext as ClusteringPlotVM;

            if (actualWidth >= 0 && data != null && data.ColCount > 0 && vm != null && vm.SampleTable != null)
            {
                double itemWidth = actualWidth / data.ColCount;
                if (itemWidth > 0)
                {
                    Point pt = e.GetPosition(this);
                    int colIndex = (int)(pt.X / itemWidth);
                    // The click is forwarded with row -1 and the column's display position.
                    vm.OnItemClicked(-1, colIndex);
                }
                // The event is marked handled whenever the data and view model are present, even
                // if a zero width leaves nothing forwarded.
                e.Handled = true;
            }

            base.OnMouseUp(e);
        }


        /// <summary>
        /// Draw the clustering control at the current view port.
        /// </summary>
        /// <param name="drawingContext">Drawing context.</param>
        protected override void OnRender(DrawingContext drawingContext)
        {
            double actualWidth = ActualWidth;
            // Three pixels are held back. Horizontal labels are drawn 3 pixels from the top, and
            // rotated labels are trimmed to this reduced height.
            double actualHeight = ActualHeight - 3;
            HierarchicalClusteringData data = Data;
            string[] labels = ColumnLabels;

            // Labels must match the column count exactly, because they are indexed through
            // ColLeaves below.
            if (actualWidth <= 0 || actualHeight <= 0 || data == null || labels == null || labels.Length != data.ColCount)
            {
                return;
            }
            double itemWidth = actualWidth / labels.Length;

            if (itemWidth <= 0)
            {
                return;
            }

            // Get the longest string.
            string longestString = string.Empty;
            // Picks the label with the most characters, skipping nulls, as the one to measure;
            // character count stands in for rendered width.
            for (int i = 0; i < labels.Length; i++)
            {
                string str = labels[i];
                if (str != null && str.Length > longestString.Length)
                {
                    longestString = str;
                }
            }

            // Stop if all empty strings.
            if (string.IsNullOrEmpty(longestString))
            {
                // If every label is null or empty, even the selection backgrounds are skipped.
                return;
            }

            CultureInfo culture = CultureInfo.CurrentUICulture;
            Brush fontColor = Brushes.Black;
            Brush selFontColor = Brushes.White;
            Brush selColor = Brushes.DodgerBlue;
            Brush noColor = Brushes.Transparent;

            // Draw background color.
            double w = Math.Round(itemWidth);
            double h = Math.Round(actualHeight);
            // Each column gets a background cell at its rounded left edge, blue when selected and
            // transparent otherwise. The h + 2 height reaches one pixel short of the full control
            // height.
            for (int i = 0; i < data.ColCount; i++)
            {
                RowVM col = data.GetCol(i);
                Brush c = col != null && col.IsSelected ? selColor : noColor;
                drawingContext.DrawRectangle(c, null, new Rect(Math.Round(itemWidth * i), 0, w, h + 2));
            }

            // Draw label's text.
            for (int j = 12; j >= 9; j--)
            {
                // Sizes 12, 11, 10 and 9 are tried in turn. The first size at which the longest
                // label fits within the column width minus 2 is used for every label, and the
                // method returns after drawing.
                FormattedText longestText = GetText(longestString, culture, j, fontColor);
                if (longestText.Width <= itemWidth - 2)
                {
                    for (int ndx = 0; ndx < data.ColCount; ndx++)
                    {
                        string str = labels[data.ColLeaves[ndx]];
                        if (!string.IsNullOrEmpty(str))
                        {
                            RowVM col = data.GetCol(ndx);
                            Brush c = col != null && col.IsSelected ? selFontColor : fontColor;
                            FormattedText text = GetText(str, culture, j, c);
                            // Other labels may still render wider than the measured one, so each
                            // is capped to the column width and trimmed with an ellipsis.
                            text.MaxTextWidth = itemWidth - 2;
                            // Despite its name, y is the horizontal start that centres the text in
                            // column ndx. With itemWidth 80, ndx 2 and text width 40, it is 160 +
                            // 40 - 20 = 180.
                            double y = Math.Round(itemWidth * ndx + itemWidth / 2 - text.Width / 2);
                            drawingContext.DrawText(text, new Point(y, 3));
                        }
                    }
                    return;
                }
            }

            // Use font rotation when no fonts will fit and item width is bigger than font height.
            int fontSize = -1;
            // Rotated text crosses the column with its height. The search therefore takes the
            // first, largest size in _fontSizeList whose measured height is no more than the
            // column width; if even size 6 is too tall, nothing is drawn.
            foreach (Tuple<double, int> tuple in _fontSizeList)
            {
                if (itemWidth >= tuple.Item1)
                {
                    fontSize = tuple.Item2;
                    break;
                }
            }

            if (fontSize < 0)
            {
                return;
            }

            // After a -90 degree rotation, a local point (a, b) appears at screen (b, -a), and
            // local x runs upward on screen.
            drawingContext.PushTransform(new RotateTransform(-90));
            for (int ndx = 0; ndx < data.ColCount; ndx++)
            {
                string str = labels[data.ColLeaves[ndx]];
                if (!string.IsNullOrEmpty(str))
                {
                    RowVM col = data.GetCol(ndx);
                    Brush c = col != null && col.IsSelected ? selFontColor : fontColor;
                    FormattedText text = GetText(str, culture, fontSize, c);
                    // Rotated labels may be as long as the reduced control height before they are
                    // trimmed.
                    text.MaxTextWidth = actualHeight;
                    double y = Math.Round(itemWidth * ndx + itemWidth / 2 - text.Height / 2);
                    // Drawing at (-text.Width - 3, y) puts the text's start at screen row
                    // text.Width + 3 and its end 3 pixels from the top, reading bottom to top. Its
                    // height spans screen columns y to y + text.Height, which centres it in column
                    // ndx.
                    drawingContext.DrawText(text, new Point(-text.Width - 3, y));
                }
            }
            // Pop removes the rotation, so later drawing on this context is not rotated.
            drawingContext.Pop();
        }

        /// <summary>
        /// Gets set of column labels.
        /// </summary>
        public string[] ColumnLabels
        {
            // Setting a new array re-renders the control through AffectsRender.
            get { return (string[])GetValue(ColumnLabelsProperty); }
            set { SetValue(ColumnLabelsProperty, value); }
        }
    }
}
