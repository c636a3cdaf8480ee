/*
 * Renders one bar for the BarVM in its DataContext. The bar is a filled rectangle whose width is
 * Value divided by the Range span times the control width. The value is drawn as a label inside
 * the bar's right end when it fits, otherwise just past the end.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using TACLibrary;
using TACResources;
using TACResources.Graph;
using Utils = TACLibrary.Utils;

namespace TACViewerLibrary.Graph.BarChart
{
    public class BarControl : Control
    {
        public static readonly DependencyProperty RangeProperty = DependencyProperty.Register(
            "Range", typeof(GraphRange), typeof(BarControl), new FrameworkPropertyMetadata(GraphRange.Default, FrameworkPropertyMetadataOptions.AffectsRender));

        protected override void OnRender(DrawingContext drawingContext)
        {
            double actualWidth = ActualWidth;
            double actualHeight = ActualHeight;

            if (actualWidth <= 0 || actualHeight <= 0)
                return;

            BarVM vm = DataContext as BarVM;
            // A missing view model or a negative value draws nothing, and so does an equal Min and
            // Max, which would divide by zero.
            if (vm == null || vm.Value < 0)
                return;

            var range = Range;
            if (range.Min == range.Max)
                return;

            // Width is measured from zero, not from Min. For example, Value 3, range 0..10 and
            // width 200 give a 60 px bar.
            var w = Math.Round(vm.Value / (range.Max - range.Min) * actualWidth);
            // The rectangle is shifted half a pixel so its one-pixel black outline lands on pixel
            // centres.
            var rect = new Rect(-0.5, 0.5, w, Math.Round(actualHeight));
            drawingContext.DrawRectangle(vm.Color, ResourceUtils.BlackPen, rect);

            var formattedText = new FormattedText(
                Utils.RoundDoubleToString(vm.Value),
                System.Globalization.CultureInfo.CurrentUICulture,
                FlowDirection.LeftToRight,
                new Typeface(FontFamily, FontStyle, FontWeight, FontStretch),
                11,
                Brushes.Black,
                null,
                TextFormattingMode.Display);
            // w is reused as the label's x. With a 60 px bar and 20 px text, 20 < 56, so x = 38
            // and the text ends 2 px inside the bar. Otherwise the text starts 2 px past the bar's
            // end.
            if (formattedText.Width < rect.Width - 4)
                w = rect.Width - formattedText.Width - 2;
            else
                w = rect.Width + 2;
            drawingContext.DrawText(formattedText, new Point(w, actualHeight / 2 - formattedText.Height / 2));
        }

        public GraphRange Range
        {
            get { return (GraphRange)GetValue(RangeProperty); }
            set { SetValue(RangeProperty, value); }
        }
    }
}
