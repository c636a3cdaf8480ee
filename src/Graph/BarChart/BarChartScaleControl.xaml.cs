/*
 * Draws the value axis below a bar chart. The control's width is cut into five equal intervals. A
 * light gray gridline marks each of the four inner divisions, and a gray value label is centred
 * under each of the six division points. Range is an affects-render dependency property, so
 * changing it redraws the scale.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using TACLibrary;
using TACResources;
using TACResources.Graph;
using Utils = TACLibrary.Utils;

using System.Globalization;

namespace TACViewerLibrary.Graph.BarChart
{
    public class BarChartScaleControl : Control
    {
        public static readonly DependencyProperty RangeProperty = DependencyProperty.Register(
            "Range", typeof(GraphRange), typeof(BarChartScaleControl), new FrameworkPropertyMetadata(GraphRange.Default, FrameworkPropertyMetadataOptions.AffectsRender));

        public GraphRange Range
        {
            get { return (GraphRange)GetValue(RangeProperty); }
            set { SetValue(RangeProperty, value); }
        }


        protected override void OnRender(DrawingContext drawingContext)
        {
            double actualWidth = ActualWidth;
            // Only the height is rounded, so gridlines end on a whole pixel.
            double actualHeight = Math.Round(ActualHeight);

            if (actualWidth <= 0 || actualHeight <= 0)
                return;

            var range = Range;
            // When Max equals Min, the pixels-per-unit division below would divide by zero, so
            // nothing is drawn.
            if (range.Max == range.Min)
                return;


            var typeface = new Typeface(FontFamily, FontStyle, FontWeight, FontStretch);
            var culture = CultureInfo.CurrentUICulture;

            // p is pixels per value unit and w is the pixel width of one interval. For example, a
            // width of 500 and a range of 0..10 give p = 50 and w = 100. At i = 2 the line sits at
            // x = 200.5 and the label reads 200 / 50 = 4.
            var p = actualWidth / (range.Max - range.Min);
            var w = actualWidth / 5;

            for (int i = 0; i <= 5; i++)
            {
                // Adding half a pixel centres the one-pixel pen on a pixel column, so the line
                // renders crisp instead of blurred across two columns.
                var x = Math.Round(w * i) + 0.5;

                // The two outer points (i = 0 and 5) get labels but no gridline.
                switch (i)
                {
                    case 0:
                    case 5:
                        break;

                    default:
                        drawingContext.DrawLine(ResourceUtils.LightGrayPen, new Point(x, 0), new Point(x, actualHeight));
                        break;
                }

                var formattedText = new FormattedText(
                    Utils.RoundDoubleToString(w * i / p),
                    culture,
                    FlowDirection.LeftToRight,
                    typeface,
                    11,
                    Brushes.Gray,
                    null,
                    TextFormattingMode.Display);
                // The label is centred on its division and placed 3 px below the control's bottom
                // edge, outside the control's own bounds.
                drawingContext.DrawText(formattedText, new Point(x - formattedText.Width / 2, actualHeight + 3));
            }
        }
    }
}
