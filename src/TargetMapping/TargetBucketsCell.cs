/*
 * Draws a row's bucket counts as a strip of equal-width cells. Each cell is shaded from AliceBlue
 * to DodgerBlue by its share of the total and labeled with its count when the label fits. Pens,
 * brushes, range labels and one tooltip are built once in the static constructor and shared by
 * every instance. Mouse moves pick the bucket under the pointer and put its range into that shared
 * tooltip. Rendering reruns whenever Data changes, because the property is registered with
 * AffectsRender.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using TACResources.Table;

namespace TACViewerLibrary.TargetMapping
{
    public class TargetBucketsCell : FrameworkElement
    {
        private static readonly Pen _borderPen;
        private static readonly Pen _bucketPen;
        private static readonly Brush _transparentBackground;
        protected static readonly System.Globalization.CultureInfo _culture;
        protected static Typeface _fontTypeface;
        private static readonly ToolTip _tooltip;
        private static readonly TargetBucketTooltip _tooltipContent;
        /// <summary>
        /// Holds nine range labels. Its length sets the bucket count for drawing and hit-testing,
        /// so Data.Values is read at indexes 0 through 8.
        /// </summary>
        public static readonly string[] BUCKETS;

        static TargetBucketsCell()
        {
            _culture = System.Globalization.CultureInfo.CurrentUICulture;
            _fontTypeface = TableConstants.CellTypeFace;

            BUCKETS = new string[] { "(-inf, -16)", "[-16, -8)", "[-8, -4)", "[-4, -2)", "[-2, 2]", "(2, 4]", "(4, 8]", "(8, 16]", "(16, inf)" };

            _borderPen = new Pen(TableConstants.CellBorderBrush, 1);
            // Frozen resources are read-only and can be shared by all cells without change
            // tracking.
            _borderPen.Freeze();

            _bucketPen = new Pen(Brushes.Black, 1);
            _bucketPen.Freeze();

            _transparentBackground = Brushes.Transparent.CloneCurrentValue();
            _transparentBackground.Freeze();

            // A single tooltip is shared; each instance points its ToolTip at it in the
            // constructor.
            _tooltip = new ToolTip();
            _tooltip.Placement = System.Windows.Controls.Primitives.PlacementMode.Top;
            _tooltipContent = new TargetBucketTooltip();
            _tooltip.Content = _tooltipContent;
        }

        public TargetBucketsCell()
        {
            this.ToolTip = _tooltip;
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            Size size = this.RenderSize;
            // The width is floored and reduced by one to leave room for the closing border drawn
            // at width + 0.5. For example, a RenderSize width of 180.6 gives a width of 179 and a
            // bucketWidth of about 19.89.
            double width = Math.Floor(size.Width - 1);
            double height = Math.Round(size.Height);

            if (height <= 0 || width <= 0)
            {
                return;
            }

            drawingContext.DrawRectangle(_transparentBackground, null, new Rect(size));

            //Draw data
            var data = this.Data;
            double bucketWidth = width / BUCKETS.Length;

            if (data != null && bucketWidth > 0)
            {
                // For example, with a sum of 50, a bucket holding 10 becomes 10 / 50 * 100 = 20.
                // The int cast truncates that share before it goes to GetColor.
                int sum = data.Values.Sum();
                for (int i = 0; i < BUCKETS.Length; i++)
                {
                    // Both x and the rect width are rounded, so neighbouring fills can overlap or
                    // leave a one-pixel gap. For example, with bucketWidth 19.89, i = 1 gives x =
                    // 20 and a width of 20.
                    double x = Math.Round(i * bucketWidth);
                    var count = data.Values[i];

                    Brush brush;
                    if (count > 0)
                    {
                        brush = new SolidColorBrush(GetColor((int)(Convert.ToSingle(count) / Convert.ToSingle(sum) * 100), 0, 100, Colors.AliceBlue, Colors.DodgerBlue));
                        brush.Freeze();
                    }
                    else
                    {
                        brush = Brushes.White;
                    }

                    drawingContext.DrawRectangle(brush, null, new Rect(x, 0, Math.Round(bucketWidth), height));

                    //Draw border
                    drawingContext.DrawLine(_borderPen, new Point(x + 0.5, 0.5), new Point(x + 0.5, height + 0.5));

                    DrawData(drawingContext, x, bucketWidth, data, i);
                }
            }

            //Draw last border
            drawingContext.DrawLine(_borderPen, new Point(width + 0.5, 0.5), new Point(width + 0.5, height + 0.5));
        }

        /// <summary>
        /// Blends each channel linearly between c1 and c2. For example, count 20 with min 0 and max
        /// 100 gives 0.2, and red becomes 240 + (30 - 240) * 0.2 = 198 for AliceBlue to DodgerBlue.
        /// </summary>
        private Color GetColor(int count, int min, int max, Color c1, Color c2)
        {
            if (count <= min)
            {
                return c1;
            }
            else if (count >= max)
            {
                return c2;
            }
            else
            {
                var percentage = (count - min) / Convert.ToSingle(max - min);

                byte newR = Convert.ToByte(Convert.ToInt32(c1.R) + Convert.ToInt32((Convert.ToInt32(c2.R) - Convert.ToInt32(c1.R)) * percentage));
                byte newG = Convert.ToByte(Convert.ToInt32(c1.G) + Convert.ToInt32((Convert.ToInt32(c2.G) - Convert.ToInt32(c1.G)) * percentage));
                byte newB = Convert.ToByte(Convert.ToInt32(c1.B) + Convert.ToInt32((Convert.ToInt32(c2.B) - Convert.ToInt32(c1.B)) * percentage));
                
                return Color.FromRgb(newR, newG, newB);
            }
        }

        /// <summary>
        /// The label is centered from the unrounded x and drawn at the top. It is skipped when it
        /// is wider than the bucket.
        /// </summary>
        private void DrawData(DrawingContext drawingContext, double x, double bucketWidth, Buckets buckets, int index)
        {
            if (buckets == null)
            {
                return;
            }
            var value = buckets.Values[index];
            if (value > 0)
            {
                var formattedText = this.GetFormattedText(value);
                //Only draw text if there's enough space
                if (formattedText.Width <= bucketWidth)
                {
                    drawingContext.DrawText(formattedText, new Point(x + (bucketWidth / 2) - (formattedText.Width / 2), 0));
                }
            }
        }

        protected override void OnMouseMove(System.Windows.Input.MouseEventArgs e)
        {
            base.OnMouseMove(e);

            // Uses ActualWidth rather than the floored render width, so hit boundaries can differ
            // slightly from the drawn ones. For example, with a bucketWidth of 20, X = 45 gives
            // index 2, which is "[-8, -4)".
            double width = ActualWidth;
            if (double.IsNaN(width) || double.IsInfinity(width) || width <= 0)
            {
                return;
            }

            var pos = e.GetPosition(this);
            double bucketWidth = width / BUCKETS.Length;
            int index = (int)(pos.X / bucketWidth);
            if (index >= 0 && index < BUCKETS.Length)
            {
                _tooltipContent.SetRange(BUCKETS[index]);
            }
            // The offsets are updated on every move so the tooltip follows the pointer.
            _tooltip.HorizontalOffset = pos.X;
            _tooltip.VerticalOffset = pos.Y + 60;
        }

        #region Data

        public static readonly DependencyProperty DataProperty = DependencyProperty.Register(
        "Data", typeof(Buckets), typeof(TargetBucketsCell),
        new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender));

        public Buckets Data
        {
            get { return (Buckets)this.GetValue(DataProperty); }
            set { this.SetValue(DataProperty, value); }
        }

        #endregion

        /// <summary>
        /// The count is formatted with CurrentUICulture at size 12 in black. Trimming is off, so
        /// only DrawData's width check keeps the text inside its bucket.
        /// </summary>
        private FormattedText GetFormattedText(int count)
        {
            return new FormattedText(count.ToString(), _culture, FlowDirection.LeftToRight, _fontTypeface, 12, Brushes.Black)
            {
                Trimming = TextTrimming.None
            };
        }
    }
}
