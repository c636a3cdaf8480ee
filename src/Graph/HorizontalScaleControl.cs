/*
 * Draws the numeric labels of a horizontal graph axis and an optional axis title. Range, Label and
 * NumOfTicks are dependency properties whose changes trigger a new render. OnRender spreads
 * NumOfTicks evenly spaced values from Range.Min to Range.Max across the width and centres each
 * label on its position. VerticalScaleControl derives from this class and reuses its properties,
 * pen and GetFormattedText.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using TACLibrary;
using TACResources;
using TACResources.Graph;

namespace TACViewerLibrary.Graph
{
    public class HorizontalScaleControl : Control
    {
        protected static readonly Pen _tickPen;
        /// <summary>
        /// Built once from the control's font properties in the constructor, so every label uses
        /// the font in effect at that point.
        /// </summary>
        private Typeface _typeface;

        public static readonly DependencyProperty RangeProperty;
        public static readonly DependencyProperty LabelProperty;
        public static readonly DependencyProperty NumOfTicksProperty;
        public static readonly DependencyProperty ConvertToLinearProperty;
        /// <summary>
        /// Range, Label and NumOfTicks also affect measure and arrange, which VerticalScaleControl
        /// relies on when it sizes itself from its labels; ConvertToLinear only forces a redraw.
        /// </summary>
        static HorizontalScaleControl()
        {
            RangeProperty = DependencyProperty.Register("Range", typeof(GraphRange), typeof(HorizontalScaleControl),
                new FrameworkPropertyMetadata(GraphRange.Default, FrameworkPropertyMetadataOptions.AffectsRender |
                                                                    FrameworkPropertyMetadataOptions.AffectsArrange |
                                                                    FrameworkPropertyMetadataOptions.AffectsMeasure));
            LabelProperty = DependencyProperty.Register("Label", typeof(string), typeof(HorizontalScaleControl),
                new FrameworkPropertyMetadata(string.Empty, FrameworkPropertyMetadataOptions.AffectsRender |
                                                                    FrameworkPropertyMetadataOptions.AffectsArrange |
                                                                    FrameworkPropertyMetadataOptions.AffectsMeasure));
            NumOfTicksProperty = DependencyProperty.Register("NumOfTicks", typeof(int), typeof(HorizontalScaleControl),
                new FrameworkPropertyMetadata(5, FrameworkPropertyMetadataOptions.AffectsRender |
                                                 FrameworkPropertyMetadataOptions.AffectsArrange |
                                                 FrameworkPropertyMetadataOptions.AffectsMeasure));
            ConvertToLinearProperty = DependencyProperty.Register("ConvertToLinear", typeof(bool), typeof(HorizontalScaleControl),
                new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.AffectsRender));
            _tickPen = new Pen(Brushes.Black, 1);
            _tickPen.Freeze();
        }

        /// <summary>
        /// All scale text is black, size 11, on one untrimmed line, so text measured here matches
        /// what is drawn.
        /// </summary>
        protected FormattedText GetFormattedText(string text, System.Globalization.CultureInfo culture)
        {
            return new FormattedText(
                text, //value
                culture, //culture
                FlowDirection.LeftToRight, //flow direction
                _typeface,
                11,
                Brushes.Black,
                null,
                TextFormattingMode.Display)
            {
                Trimming = TextTrimming.None,
                MaxLineCount = 1
            };
        }

        public HorizontalScaleControl()
        {
            _typeface = new Typeface(FontFamily, FontStyle, FontWeight, FontStretch);
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            // render logic - draw text, etc.
            var width = (int)RenderSize.Width;
            var height = (int)RenderSize.Height;
            var range = Range;

            if (width <= 0 || height <= 0)
            {
                return; // nothing to draw
            }

            var culture = System.Globalization.CultureInfo.CurrentUICulture;
            var num = NumOfTicks;
            // At least two ticks are needed because the step divides by num - 1; smaller counts
            // fall back to 5.
            if (num <= 1)
            {
                num = 5;
            }
            bool convert = ConvertToLinear;

            // An empty range draws no tick labels, which also avoids a division by zero, but the
            // title is still drawn.
            if (range.Min != range.Max)
            {
                // Example: a width of 200, a range of 0 to 10 and 5 ticks give a step of 2.5 and
                // 20 pixels per unit, so labels centre at 0, 50, 100, 150 and 200.
                var ratio = width / (range.Max - range.Min);
                var roundTo = (range.Max - range.Min) / (num - 1);
                Rect? lastLoc = null;
                for (int i = 0; i < num; i++)
                {
                    double digit = Utils.RoundDouble(range.Min + roundTo * i);
                    double pos = Math.Round((digit - range.Min) * ratio);

                    string text;
                    // With ConvertToLinear set, the axis values pass through Utils.LogToLinear
                    // before formatting, while their positions stay on the original scale.
                    if (convert)
                        text = Utils.RoundDoubleToString(Utils.LogToLinear((float)digit));
                    else
                        text = Utils.RoundDoubleToString(digit);
                    var formattedText = GetFormattedText(text, culture);

                    var loc = new Point(pos - formattedText.Width / 2, 10);
                    var loc2 = new Rect(loc.X, loc.Y, formattedText.Width, formattedText.Height);
                    // A label that overlaps the last drawn one is skipped; the skip resets
                    // lastLoc, so the label after it is drawn with no overlap check.
                    if (lastLoc == null || !loc2.IntersectsWith(lastLoc.Value))
                    {
                        drawingContext.DrawText(formattedText, loc);
                        lastLoc = loc2;
                    }
                    else
                    {
                        lastLoc = null;
                    }
                }
            }

            var label = Label;
            if (!string.IsNullOrEmpty(label))
            {
                var formattedText = GetFormattedText(label, culture);
                // The title is centred horizontally, with its bottom 3 pixels above the control's
                // lower edge.
                drawingContext.DrawText(formattedText, new Point(width / 2.0 - formattedText.Width / 2, height - formattedText.Height - 3));
            }
        }

        public GraphRange Range
        {
            get { return (GraphRange)GetValue(RangeProperty); }
            set { SetValue(RangeProperty, value); }
        }

        public string Label
        {
            get { return (string)GetValue(LabelProperty); }
            set { SetValue(LabelProperty, value); }
        }

        public int NumOfTicks
        {
            get { return (int)GetValue(NumOfTicksProperty); }
            set { SetValue(NumOfTicksProperty, value); }
        }

        public bool ConvertToLinear
        {
            get { return (bool)GetValue(ConvertToLinearProperty); }
            set { SetValue(ConvertToLinearProperty, value); }
        }
    }
}
