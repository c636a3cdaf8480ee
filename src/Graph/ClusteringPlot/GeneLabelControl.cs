using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using TACLibrary.Table;
using TACResources.ClusteredHeatmap;
using TACResources.Table;

namespace TACViewerLibrary.Graph.ClusteringPlot
{
    /// <summary>
    /// A control that draws labels of genes.
    /// </summary>
    public class GeneLabelControl : SelectableClusteringControl
    {
        /// <summary>
        /// Row label column dependency property.
        /// </summary>
        public static readonly DependencyProperty RowLabelColumnProperty = DependencyProperty.Register(nameof(RowLabelColumn), typeof(ITableColumn<string>), typeof(GeneClusteringControl), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender));


        /// <summary>
        /// Array of font size data indexed by line width.
        /// </summary>
        private readonly Tuple<double, int>[] _fontSizeList;

        /// <summary>
        /// Typeface for labels.
        /// </summary>
        private readonly Typeface _typeface;

        /// <summary>
        /// Tooltip.
        /// </summary>
        private ToolTip _tooltip;


        /// <summary>
        /// Default constructor.
        /// </summary>
        public GeneLabelControl()
        {
            _typeface = new Typeface(FontFamily, FontStyle, FontWeight, FontStretch);

            // Compute text height for each font size
            _fontSizeList = new Tuple<double, int>[7];
            int fontSize = 12; // Max font size
            CultureInfo culture = CultureInfo.CurrentUICulture;
            for (int i = 0; i < _fontSizeList.Length; i++)
            {
                FormattedText text = GetText("SAMPLE_TEXT", culture, fontSize, Brushes.Black);
                _fontSizeList[i] = new Tuple<double, int>(text.Height, fontSize);
                fontSize--;
            }

            // Create tooltip.
            _tooltip = new ToolTip();
            _tooltip.Placement = PlacementMode.Relative;
            _tooltip.PlacementTarget = this;
            ToolTip = _tooltip;
        }


        /// <summary>
        /// Handler for normal mouse move.
        /// </summary>
        /// <param name="pt">Mouse position.</param>
        /// <param name="itemIndex">Item index.</param>
        /// <param name="data">Item data.</param>
        /// <param name="actualWidth">Actual width.</param>
        /// <param name="percentageToShow">Percentage to show.</param>
        /// <param name="viewportHeight">Viewport height.</param>
        /// <param name="itemsToShow">Range of items to show.</param>
        /// <param name="itemHeight">Item height.</param>
        protected override void OnNormalMouseMove(Point pt, int itemIndex, HierarchicalClusteringData data, double actualWidth, double percentageToShow, double viewportHeight, double itemsToShow, double itemHeight)
        {
            // Constuct string for tooltip display.
            ITableColumn<string> rowLabelCol = RowLabelColumn;
            RowVM row = data.GetRow(itemIndex);
            // When the label column has no value for the row, the row ID is shown; if there is no
            // row, there is no text.
            string s = row != null ? rowLabelCol != null && rowLabelCol.TryGetValue(row.RowIndex, out s) ? s : row.ID : null;
            if (string.IsNullOrEmpty(s))
            {
                _tooltip.Content = s;
                if (_tooltip.IsEnabled)
                {
                    // An empty label turns the tooltip off so that no empty popup appears.
                    _tooltip.IsEnabled = false;
                }
            }
            else
            {
                _tooltip.Content = s;
                _tooltip.HorizontalOffset = pt.X + 6;
                _tooltip.VerticalOffset = pt.Y + 20;
                if (!_tooltip.IsEnabled)
                {
                    _tooltip.IsEnabled = true;
                }
            }
        }


        /// <summary>
        /// Draw the dendrogram at the given viewport.
        /// </summary>
        /// <param name="drawingContext">Drawing context.</param>
        /// <param name="data">View data, hierarchical clustering data.</param>
        /// <param name="actualWidth">Actual width of the control.</param>
        /// <param name="verticalOffset">Scrolled down height.</param>
        /// <param name="itemHeight">Height of each gene.</param>
        /// <param name="itemWidth">Width of each sample.</param>
        /// <param name="rectWidth">Ceiling of actual width.</param>
        /// <param name="rectHeight">Ceiling of actual height.</param>
        /// <param name="verticalStart">First pixel row to draw.</param>
        /// <param name="verticalEnd">Last pixel row to draw.</param>
        protected override void Draw(DrawingContext drawingContext, HierarchicalClusteringData data, double actualWidth, double verticalOffset, double itemHeight, double itemWidth, int rectWidth, int rectHeight, int verticalStart, int verticalEnd)
        {
            // Widths of 3 or less leave no room past the 3 pixel text indent.
            if (actualWidth <= 3)
            {
                return;
            }

            // Draw background rectangle.
            drawingContext.DrawRectangle(Brushes.Transparent, null, new Rect(0, verticalOffset, actualWidth, ViewportHeight));

            // Compute the largest font size that fits the item height.
            int lastFontSizeIndex = -1;
            // Despite its name, this variable holds a font size, not an index; it stays -1 when
            // rows are too short for size 6.
            for (int i = 0; i < _fontSizeList.Length; i++)
            {
                Tuple<double, int> tuple = _fontSizeList[i];
                if (itemHeight >= tuple.Item1)
                {
                    lastFontSizeIndex = tuple.Item2;
                    break;
                }
            }

            ITableColumn<string> rowLabelCol = RowLabelColumn;

            // Start iterating through the name strings. Skip row if not in view range.
            int startIndex = (int)(verticalOffset / itemHeight);
            // Two extra rows are started above the view so that partly visible labels at the top
            // are still drawn.
            startIndex = Math.Max(0, startIndex - 2);

            int itemDispHeight = (int)Math.Max(Math.Floor(itemHeight), 1);
            int itemDispWidth = (int)Math.Max(Math.Floor(actualWidth), 1);
            double yAxisOffset = itemHeight / 2;
            CultureInfo culture = CultureInfo.CurrentUICulture;
            Brush defBrush = Brushes.Black;
            Brush selBrush = Brushes.White;
            Brush selColor = Brushes.DodgerBlue;

            for (int i = startIndex; i < data.RowCount; i++)
            {
                int y = (int)Math.Round(itemHeight * i);
                // verticalEnd is compared here as a pixel y value.
                if (y > verticalEnd)
                {
                    break;
                }

                RowVM row = data.GetRow(i);
                if (row != null)
                {
                    // When no font fits, selected rows are still shown as a full-height highlight
                    // with no text.
                    if (lastFontSizeIndex > 0)
                    {
                        string label = GetRowLabel(rowLabelCol, row);

                        Brush brush;
                        if (row.IsSelected)
                        {
                            brush = selBrush;
                            // The highlight is inset by 1 pixel top and bottom so adjacent
                            // selected rows stay visibly separate.
                            drawingContext.DrawRectangle(selColor, null, new Rect(0, y + 1, itemDispWidth - 1, itemDispHeight - 2));
                        }
                        else
                        {
                            brush = defBrush;
                        }

                        FormattedText text = GetText(label, culture, lastFontSizeIndex, brush);

                        // Left-aligned text, center in the middle.
                        text.MaxTextWidth = actualWidth - 3;
                        text.Trimming = TextTrimming.CharacterEllipsis;
                        // The text is vertically centred on the row centre at y plus half the item
                        // height.
                        drawingContext.DrawText(text, new Point(3, Math.Round(y - text.Height / 2 + yAxisOffset)));
                    }
                    else if (row.IsSelected)
                    {
                        drawingContext.DrawRectangle(selColor, null, new Rect(0, y, itemDispWidth, itemDispHeight));
                    }
                }
            }
        }


        /// <summary>
        /// Get row label.
        /// </summary>
        /// <param name="rowLabelCol">Label column.</param>
        /// <param name="row">Row.</param>
        private static string GetRowLabel(ITableColumn<string> rowLabelCol, RowVM row)
        {
            string s;
            return rowLabelCol != null && rowLabelCol.TryGetValue(row.RowIndex, out s) ? s : row.ID;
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
                MaxLineCount = 1
            };
        }

        /// <summary>
        /// Gets or sets row label tables.
        /// </summary>
        public ITableColumn<string> RowLabelColumn
        {
            get { return (ITableColumn<string>)GetValue(RowLabelColumnProperty); }
            set { SetValue(RowLabelColumnProperty, value); }
        }
    }
}
