/*
 * Draws the X-axis labels of a line plot: one tick per label, evenly spaced, with each label
 * rotated by XLabelAngle degrees below its tick. MeasureOverride reserves the height of the
 * rotated bounding box of the longest label. OnRender spaces the ticks with a 20-pixel margin at
 * each end and draws text only when the spacing is at least MIN_TEXT_WIDTH. Both passes build text
 * through GetFormattedText with the same typeface and font size, so the reserved height matches
 * the drawn text.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Globalization;
using TACResources;
using TACResources.ViewModels;
using TACLibrary;
using TACPCALibrary.Config;

namespace TACViewerLibrary.Graph.LinePlot
{
    public class LinePlotXLabelControl : Control
    {
        public List<string> Labels
        {
            get { return (List<string>)GetValue(LabelsProperty); }
            set { SetValue(LabelsProperty, value); }
        }

        public static readonly DependencyProperty LabelsProperty =
            DependencyProperty.Register("Labels", typeof(List<string>), typeof(LinePlotXLabelControl), new FrameworkPropertyMetadata(null,
                FrameworkPropertyMetadataOptions.AffectsMeasure | FrameworkPropertyMetadataOptions.AffectsArrange | FrameworkPropertyMetadataOptions.AffectsRender));

        private readonly Typeface _typeface;
        private const double _fontSize = 11;

        protected const double MIN_TEXT_WIDTH = 10;

        protected double XLabelAngle = 65;

        public LinePlotXLabelControl()
        {
            // The typeface is taken from the font properties at construction, so later font
            // changes do not reach it.
            _typeface = new Typeface(FontFamily, FontStyle, FontWeight, FontStretch);
        }
        protected override Size MeasureOverride(Size constraint)
        {
            var labels = Labels;
            if (labels == null || labels.Count == 0)
                return new Size(0, 0);

            int i = labels.Count;
            double width;
            if (i > 1)
                width = constraint.Width / i;
            else
                width = constraint.Width;
            // This is each label's share of the width; below MIN_TEXT_WIDTH the control asks for
            // no space at all.
            if (width < MIN_TEXT_WIDTH)
                return new Size(0, 0);

            {
                // The label with the most characters is measured as the one needing the most room;
                // null labels are skipped, and all-empty labels give zero size.
                string longest_text = string.Empty;
                foreach (var label in labels)
                {
                    if (label != null && label.Length > longest_text.Length)
                        longest_text = label;
                }
                if (longest_text.Length == 0)
                    return new Size(0, 0);

                var text = GetFormattedText(longest_text, CultureInfo.CurrentUICulture, _fontSize);
                var size = new Rect(new Size(text.Width, text.Height));
                // Rotating the text rectangle and taking its bounds gives the height a slanted
                // label needs, with 3 pixels added below; the width comes from the base measure.
                size = new RotateTransform(XLabelAngle).TransformBounds(size);

                var result = base.MeasureOverride(constraint);
                result.Height = size.Height + 3;
                return result;
            }
        }
        protected FormattedText GetFormattedText(string text, CultureInfo culture, double size)
        {
            return new FormattedText(text, culture, FlowDirection.LeftToRight, _typeface, size, Brushes.Black, null, TextFormattingMode.Display)
            {
                Trimming = TextTrimming.None,
                MaxLineCount = 1
            };
        }
        protected override void OnRender(DrawingContext drawingContext)
        {
            Size size = RenderSize;
            int width = (int)size.Width;
            int height = (int)size.Height;
            var labels = Labels;
            if (width <= 0 || height <= 0 || labels == null || labels.Count == 0)
                return;

            int i = labels.Count;
            double line_width;
            // A single label is centred; otherwise ticks run from x = 20 to width - 20, so width
            // 440 with 5 labels gives spacing 100 and ticks at 20, 120, 220, 320 and 420.
            if (i == 1)
                line_width = width / 2d;
            else
                line_width = (width - 40) / (double)(i - 1);
            if (line_width <= 0)
                return;

            var culture = CultureInfo.CurrentUICulture;
            for (int k = 0; k < labels.Count; k++)
            {
                int x = (int)Math.Round(line_width * k + 20);
                if (labels.Count == 1)
                    x = width / 2;

                // Half-pixel offsets place the 5-pixel tick on pixel centres.
                drawingContext.DrawLine(ResourceUtils.BlackPen, new Point(x + 0.5, 0.5), new Point(x + 0.5, 5.5));

                var label = labels[k];
                if (!string.IsNullOrEmpty(label) && line_width >= MIN_TEXT_WIDTH)
                    DrawRotatedText(label, culture, drawingContext, x);
            }
        }

        protected void DrawRotatedText(string text, CultureInfo culture, DrawingContext drawingContext, int x)
        {
            var formattedText = GetFormattedText(text, culture, _fontSize);
            double width = formattedText.Width - formattedText.OverhangLeading;
            double height = formattedText.Height;

            TranslateTransform textPosition = new TranslateTransform();
            {
                // The text is first centred on the origin so the rotation turns it about its own
                // middle.
                textPosition.Y = -height / 2;
                textPosition.X = -width / 2;
            }
            RotateTransform rotate = new RotateTransform(XLabelAngle);
            var formattedTextRect = new Rect(0, 0, width, height);
            Rect bbox = rotate.TransformBounds(formattedTextRect);

            // The rotated bounding box places that middle half its width right of x - 5 and half
            // its height plus 5 below the top, so the label hangs down and to the right of its
            // tick.
            Point destination = new Point(x - 5, bbox.Height / 2 + 5);
            TranslateTransform transformPosition = new TranslateTransform(destination.X, destination.Y);
            transformPosition.X += bbox.Width / 2;

            // The last pushed transform applies first, so the text is centred, then rotated, then
            // moved; the three Pops undo the pushes in reverse order.
            drawingContext.PushTransform(transformPosition);
            drawingContext.PushTransform(rotate);
            drawingContext.PushTransform(textPosition);
            drawingContext.DrawText(formattedText, new Point(0, 0));
            drawingContext.Pop();
            drawingContext.Pop();
            drawingContext.Pop();
        }
    }
}
