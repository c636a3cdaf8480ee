/*
 * Provides base WPF controls for the clustering plot. ClusteringControlBase exposes the
 * HierarchicalClusteringData, a RefreshFlag whose change forces a redraw, and a shared frozen
 * black pen. GeneClusteringControl adds zoom and scrolling: PercentageToShow, ViewportHeight and
 * VerticalOffset drive MeasureOverride, which asks for more height than the viewport when only
 * part of the rows is shown. They also drive OnRender, which works out the per-row and per-column
 * cell size and the visible pixel band before handing off to the subclass's Draw, the only member
 * subclasses must supply.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using TACPCALibrary.PCA;

namespace TACViewerLibrary.Graph.ClusteringPlot
{
    public abstract class ClusteringControlBase : Control
    {
        protected static Pen _blackPen;

        static ClusteringControlBase()
        {
            // AffectsRender means any change of this value invalidates rendering, so bumping the
            // number redraws the control without replacing Data.
            RefreshFlagProperty = DependencyProperty.Register("RefreshFlag", typeof(int), typeof(ClusteringControlBase), new FrameworkPropertyMetadata(-1,
                FrameworkPropertyMetadataOptions.AffectsRender));

            // Changing Data invalidates measure and arrange as well as render, because the row
            // count sets the height the control asks for.
            DataProperty = DependencyProperty.Register("Data", typeof(HierarchicalClusteringData), typeof(ClusteringControlBase), new FrameworkPropertyMetadata(null,
                FrameworkPropertyMetadataOptions.AffectsMeasure | FrameworkPropertyMetadataOptions.AffectsArrange | FrameworkPropertyMetadataOptions.AffectsRender));

            _blackPen = new Pen(Brushes.Black, 1);
            // Freezing makes the shared pen read-only, so every derived control can draw with it
            // without change tracking, and it may be used across threads.
            _blackPen.Freeze();
        }

        public static readonly DependencyProperty RefreshFlagProperty;

        /// <summary>
        /// 每次触发导致重绘。
        /// </summary>
        public int RefreshFlag
        {
            get { return (int)GetValue(RefreshFlagProperty); }
            set { SetValue(RefreshFlagProperty, value); }
        }


        public static readonly DependencyProperty DataProperty;

        public HierarchicalClusteringData Data
        {
            get { return (HierarchicalClusteringData)GetValue(DataProperty); }
            set { SetValue(DataProperty, value); }
        }
    }

    public abstract class GeneClusteringControl : ClusteringControlBase
    {
        public static readonly DependencyProperty PercentageToShowProperty = DependencyProperty.Register("PercentageToShow", typeof(double), typeof(GeneClusteringControl), new FrameworkPropertyMetadata(1.0,
            FrameworkPropertyMetadataOptions.AffectsMeasure | FrameworkPropertyMetadataOptions.AffectsArrange | FrameworkPropertyMetadataOptions.AffectsRender));

        public static readonly DependencyProperty ViewportHeightProperty = DependencyProperty.Register("ViewportHeight", typeof(double), typeof(GeneClusteringControl), new FrameworkPropertyMetadata(0.0,
            FrameworkPropertyMetadataOptions.AffectsMeasure | FrameworkPropertyMetadataOptions.AffectsArrange | FrameworkPropertyMetadataOptions.AffectsRender));

        /// <summary>
        /// 0到1之间的值。
        /// </summary>
        public double PercentageToShow
        {
            get { return (double)GetValue(PercentageToShowProperty); }
            set { SetValue(PercentageToShowProperty, value); }
        }

        /// <summary>
        /// 可见区域的实际高度。
        /// </summary>
        public double ViewportHeight
        {
            get { return (double)GetValue(ViewportHeightProperty); }
            set { SetValue(ViewportHeightProperty, value); }
        }

        public static readonly DependencyProperty VerticalOffsetProperty = DependencyProperty.Register("VerticalOffset", typeof(double), typeof(GeneClusteringControl), new FrameworkPropertyMetadata(0.0,
            FrameworkPropertyMetadataOptions.AffectsRender));

        /// <summary>
        /// 帧垂直方向的偏移量。
        /// </summary>
        public double VerticalOffset
        {
            get { return (double)GetValue(VerticalOffsetProperty); }
            set { SetValue(VerticalOffsetProperty, value); }
        }

        protected override System.Windows.Size MeasureOverride(System.Windows.Size availableSize)
        {
            var data = Data;
            double percentage = PercentageToShow;
            double viewport_height = ViewportHeight;
            // Returns zero size when there is nothing to lay out, which also keeps the divisions
            // below away from zero.
            if (data == null || percentage <= 0 || viewport_height <= 0 || data.RowCount <= 0)
                return new Size(0, 0);
            double width = availableSize.Width;
            // An unbounded available width is reported as 0, because MeasureOverride may not
            // return an infinite desired size.
            if (double.IsInfinity(width))
                width = 0;

            double totalHeight = data.RowCount * percentage;
            // The row count cancels out, so this is viewport / percentage: with a 400-pixel
            // viewport and 0.25 shown, the control asks for 1600 pixels and scrolling shows a
            // quarter of the rows at a time.
            double itemHeight = viewport_height / totalHeight * data.RowCount;

            return new Size(width, itemHeight);
        }
        protected override void OnRender(DrawingContext drawingContext)
        {
            try
            {
                double actualWidth = ActualWidth;
                double actualHeight = ActualHeight;
                if (actualWidth <= 0 || actualHeight <= 0)
                    return;

                var data = Data;
                double percentage = PercentageToShow;
                double viewportHeight = ViewportHeight;
                double verticalOffset = VerticalOffset;
                if (data == null || percentage <= 0 || viewportHeight <= 0 || data.RowCount <= 0 || data.ColCount <= 0)
                    return;

                double totalHeight = data.RowCount * percentage;
                // This gives pixels per row; a 400-pixel viewport, 100 rows and percentage 0.25
                // give 400 / 25 = 16 pixels.
                double itemHeight = viewportHeight / totalHeight;
                double itemWidth = actualWidth / data.ColCount;
                if (itemWidth <= 0 || itemHeight <= 0 || totalHeight <= 0)
                    return;

                // Whole-pixel sizes, rounded up, are passed to Draw together with the exact sizes.
                int rectWidth = (int)Math.Ceiling(itemWidth);
                int rectHeight = (int)Math.Ceiling(itemHeight);

                // This is the visible band in pixels, widened by one pixel on each side and
                // clamped at 0; offset 100 with a 400-pixel viewport gives 99 to 501.
                int verticalStart = Math.Max(0, (int)Math.Floor(verticalOffset - 1));
                int verticalEnd = (int)Math.Ceiling(verticalOffset + ViewportHeight + 1);

                Draw(drawingContext, data, actualWidth, verticalOffset, itemHeight, itemWidth, rectWidth, rectHeight, verticalStart, verticalEnd);
            }
            catch
            {
                // The exception is rethrown unchanged, so errors from Draw reach the caller as if
                // there were no try.
                throw;
            }
        }

        protected GeneClusteringControl()
        {
        }

        /// <summary>
        /// verticalStart and verticalEnd are pixel bounds in the same units as verticalOffset, not
        /// row indices, and itemHeight is pixels per row.
        /// </summary>
        protected abstract void Draw(DrawingContext drawingContext, HierarchicalClusteringData data, double actualWidth,
            double verticalOffset, double itemHeight, double itemWidth, int rectWidth, int rectHeight, int verticalStart, int verticalEnd);
    }
}
