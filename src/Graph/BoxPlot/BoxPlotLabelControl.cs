/*
 * Draws the group labels beneath a box plot as text turned 90 degrees, with one label centered in
 * each equal-width slot across the control. Layout requests a width of ViewportWidth times Scale.
 * It requests enough height for the longest name once rotated, or zero height when there are no
 * names or the slots would be narrower than MIN_TEXT_WIDTH. Rendering draws a top rule and then
 * passes each bucket's slot center to DrawRotatedText. Data, Scale and ViewportWidth re-run
 * measure, arrange and render, while RefreshFlag re-runs render only. BoxPlotBucketVM supplies
 * each label's Name along with the bucket's row and percentile infos.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using TACLibrary;
using TACResources;
using TACResources.ViewModels;

namespace TACViewerLibrary.Graph.BoxPlot
{
    public class BoxPlotLabelControl : Control
    {
        /// <summary>
        /// Carries no data of its own; setting it to any new value, for example by incrementing it,
        /// makes OnRender run again because of AffectsRender.
        /// </summary>
        public static readonly DependencyProperty RefreshFlagProperty = DependencyProperty.Register("RefreshFlag", typeof(int), typeof(BoxPlotLabelControl), new FrameworkPropertyMetadata(0,
            FrameworkPropertyMetadataOptions.AffectsRender));

        public int RefreshFlag
        {
            get { return (int)GetValue(RefreshFlagProperty); }
            set { SetValue(RefreshFlagProperty, value); }
        }

        /// <summary>
        /// Buckets in display order, one slot each; a null or empty array gives zero height and no
        /// labels.
        /// </summary>
        public static readonly DependencyProperty DataProperty = DependencyProperty.Register("Data", typeof(BoxPlotBucketVM[]), typeof(BoxPlotLabelControl), new FrameworkPropertyMetadata(null,
            FrameworkPropertyMetadataOptions.AffectsMeasure | FrameworkPropertyMetadataOptions.AffectsArrange | FrameworkPropertyMetadataOptions.AffectsRender));

        public BoxPlotBucketVM[] Data
        {
            get { return (BoxPlotBucketVM[])GetValue(DataProperty); }
            set { SetValue(DataProperty, value); }
        }

        /// <summary>
        /// Multiplied by ViewportWidth in MeasureOverride to get the requested width; a zero or
        /// negative value in either gives a width of 0.
        /// </summary>
        public static readonly DependencyProperty ScaleProperty = DependencyProperty.Register("Scale", typeof(double), typeof(BoxPlotLabelControl), new FrameworkPropertyMetadata(1.0,
            FrameworkPropertyMetadataOptions.AffectsMeasure | FrameworkPropertyMetadataOptions.AffectsArrange | FrameworkPropertyMetadataOptions.AffectsRender));

        public double Scale
        {
            get { return (double)GetValue(ScaleProperty); }
            set { SetValue(ScaleProperty, value); }
        }

        public static readonly DependencyProperty ViewportWidthProperty = DependencyProperty.Register("ViewportWidth", typeof(double), typeof(BoxPlotLabelControl), new FrameworkPropertyMetadata(0.0,
            FrameworkPropertyMetadataOptions.AffectsMeasure | FrameworkPropertyMetadataOptions.AffectsArrange | FrameworkPropertyMetadataOptions.AffectsRender));

        public double ViewportWidth
        {
            get { return (double)GetValue(ViewportWidthProperty); }
            set { SetValue(ViewportWidthProperty, value); }
        }


        /// <summary>
        /// Built once from the control's font properties during construction, so the measured and
        /// drawn text keep the font that was current at that moment.
        /// </summary>
        private readonly Typeface _typeface;

        public BoxPlotLabelControl()
        {
            _typeface = new Typeface(FontFamily, FontStyle, FontWeight, FontStretch);
        }

        public const double LabelAngle = 90;
        private const double _fontSize = 11.0;
        protected const double MIN_TEXT_WIDTH = 10; // if the width of the control is less than this many px for each group, just don't render the text
        /// <summary>
        /// The constraint is ignored. Example: ViewportWidth 400 and Scale 1.5 give a width of 600;
        /// with 20 buckets each slot is 30 px, so the labels are measured, while 100 buckets give 6
        /// px slots and a height of 0.
        /// </summary>
        protected override Size MeasureOverride(Size constraint)
        {
            double totalWidth;
            double viewportWidth = ViewportWidth;
            double scale = Scale;
            if (viewportWidth <= 0 || scale <= 0)
            {
                totalWidth = 0;
            }
            else
            {
                totalWidth = viewportWidth * scale;
            }

            double height;
            var data = Data;
            if (data == null || data.Length == 0)
            {
                height = 0;
            }
            else if (totalWidth / data.Length < MIN_TEXT_WIDTH)
            {
                // group bucket width is too less, in this situation we don't render group labels
                height = 0;
            }
            else
            {
                // find the max length string
                string maxString = string.Empty;
                // The longest name is chosen by character count, and only that name is measured.
                foreach (var info in data)
                {
                    if (info.Name != null && info.Name.Length > maxString.Length)
                    {
                        maxString = info.Name;
                    }
                }

                if (maxString.Length == 0)
                {
                    height = 0;
                }
                else
                {
                    FormattedText formattedText = GetFormattedText(maxString, CultureInfo.CurrentUICulture, _fontSize);
                    // have to do rotation
                    var rotate = new RotateTransform(LabelAngle);
                    // A 90-degree rotation swaps the box's sides, so the rotated height equals the
                    // text width; a name 60 px wide and 14 px tall gives a height of 60 + 10 = 70.
                    var newBounds = rotate.TransformBounds(new Rect(new Size(formattedText.Width, formattedText.Height)));
                    height = newBounds.Height + MIN_TEXT_WIDTH;
                }
            }
            return new Size(totalWidth, height);
        }

        /// <summary>
        /// Every label is single-line, untrimmed black text with display-mode formatting, so
        /// measuring and rendering give the same size for the same string.
        /// </summary>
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
            // Sizes are floored so that the rule and the slot widths use whole pixels.
            double actualHeight = Math.Floor(ActualHeight);
            double actualWidth = Math.Floor(ActualWidth);
            if (actualHeight <= 0 || actualWidth <= 0)
            {
                return;
            }

            // Top rule across the full width, drawn even when there is no data.
            drawingContext.DrawLine(ResourceUtils.BlackPen, new Point(0.5, 0.5), new Point(actualWidth, 0.5));

            var data = Data;
            if (data == null || data.Length == 0)
            {
                return;
            }

            CultureInfo culture = CultureInfo.CurrentUICulture;

            // Slots here come from ActualWidth, not from ViewportWidth times Scale; slot i is
            // centered at groupItemWidth * i + groupItemWidth / 2, so 600 px and 20 buckets give
            // 30 px slots, and bucket 2 sits at x 75.
            double groupItemWidth = actualWidth / data.Length;
            for (int i = 0; i < data.Length; i++)
            {
                var item = data[i];
                int xSignal = (int)Math.Round(groupItemWidth * i + groupItemWidth / 2);

                string name = item.Name;
                // When slots are narrower than MIN_TEXT_WIDTH, every label is skipped, which
                // matches the zero height MeasureOverride requests in that case.
                if (string.IsNullOrEmpty(name) || groupItemWidth < MIN_TEXT_WIDTH)
                {
                    continue;
                }

                DrawRotatedText(name, culture, drawingContext, xSignal);
            }
        }

        /// <summary>
        /// Transforms are pushed outer to inner, so the text is first centered on the origin, then
        /// turned 90 degrees clockwise, then moved to its slot; the three Pop calls must match the
        /// three pushes or later drawing would inherit the transforms.
        /// </summary>
        protected void DrawRotatedText(string text, CultureInfo culture, DrawingContext drawingContext, int x)
        {
            FormattedText formattedText = GetFormattedText(text, culture, _fontSize);
            // The leading overhang is removed from the layout width before the text is centered.
            double width = formattedText.Width - formattedText.OverhangLeading;
            double height = formattedText.Height;

            var translateCenterText = new TranslateTransform();
            translateCenterText.Y = -height / 2;
            translateCenterText.X = -width / 2;

            var rotate = new RotateTransform(LabelAngle);

            Rect bounds = new Rect(0, 0, width, height);
            Rect newBounds = rotate.TransformBounds(bounds);

            // we should let the text be slightly above x position so we ocrrect it to be more over it (rather than on next group)
            Point point = new Point(x - 5, newBounds.Height / 2 + 5);
            var translateToGroup = new TranslateTransform(point.X, point.Y);
            // After rotation the box is newBounds.Width (the text height) wide and
            // newBounds.Height (the text width) tall, so the label's top lands 5 px below the
            // control's top and its center sits at x - 5 + textHeight / 2; x 75 with 14 px text
            // gives 77.
            translateToGroup.X += newBounds.Width / 2;

            drawingContext.PushTransform(translateToGroup);
            drawingContext.PushTransform(rotate);
            drawingContext.PushTransform(translateCenterText);
            drawingContext.DrawText(formattedText, new Point(0, 0));
            drawingContext.Pop();
            drawingContext.Pop();
            drawingContext.Pop();
        }
    }

    /// <summary>
    /// Name raises change notification through SetField, while Row and Infos are fixed by the
    /// constructor, which writes _name directly so that no notification fires during construction.
    /// </summary>
    public class BoxPlotBucketVM : BaseVM
    {
        private string _name;
        public string Name
        {
            get { return _name; }
            set { SetField(ref _name, value); }
        }

        public PercentilesInfo[] Infos
        {
            get;
            private set;
        }

        public TACResources.Table.RowVM Row
        {
            get;
            private set;
        }

        public BoxPlotBucketVM(string name, TACResources.Table.RowVM row, PercentilesInfo[] infos)
        {
            _name = name;
            Row = row;
            Infos = infos;
        }
    }
}
