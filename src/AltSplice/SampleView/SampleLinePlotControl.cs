/*
 * Plots each sample as a polyline through its per-PSR signal values. OnRender rasterises the lines
 * with GDI+ into a bitmap that covers only the scrolled viewport plus a small margin, converts it
 * into a frozen WPF image, and adds grid lines, y-axis labels and a frame on top. Lines are drawn
 * in three passes: filtered-out samples, then passing unselected samples, then selected ones, so
 * selected lines end up on top. While drawing, DrawLine records a hit rectangle in control
 * coordinates for every dot. The mouse-move, click and lasso overrides pass the matching items to
 * the GenomicVM's SampleView for tooltip text and selection.
 */
using System;
using System.Collections.Generic;
using System.Drawing.Drawing2D;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using TACLibrary;
using TACResources;
using TACResources.Graph;
using TACResources.Table;
using TACViewerLibrary.AltSplice.GenomicView;
using TACViewerLibrary.Graph;

namespace TACViewerLibrary.AltSplice.SampleView
{
    public class SampleLinePlotControl : GraphControlGDI<SampleDataVM>
    {
        /// <summary>
        /// Splits the y range into 4 bands: OnRender draws 3 inner grid lines (i = 1..3) and 5
        /// labels (i = 0..4). A bitmap shorter than 4 px is not drawn.
        /// </summary>
        private const int TICK_COUNT = 4;
        private readonly Typeface _typeFace;
        /// <summary>
        /// Samples that fail the row filter are drawn with this gray pen, 1.51 wide like the
        /// per-sample pens from SampleTrackVM.
        /// </summary>
        private readonly System.Drawing.Pen _filteredLineColor = new System.Drawing.Pen(System.Drawing.Color.DarkGray, 1.51f);
        private readonly TupleGraphToolTip _toolTip;

        /// <summary>
        /// Releases the GDI bitmap handle created by Bitmap.GetHbitmap, which the garbage collector
        /// does not free.
        /// </summary>
        [DllImport("gdi32.dll")]
        private static extern bool DeleteObject(IntPtr hObject);

        public SampleLinePlotControl()
        {
            // The typeface is captured once from the font settings at construction, so GetText
            // does not pick up font changes made later.
            _typeFace = new Typeface(FontFamily, FontStyle, FontWeight, FontStretch);
            _toolTip = new TupleGraphToolTip();
            _toolTip.SetBackground(Colors.WhiteSmoke.GetAlphaColor(0.9).ToBrush());
            // With relative placement, the offsets set in OnGraphMouseMove are measured from this
            // control's top-left corner.
            _toolTip.Placement = PlacementMode.Relative;
            _toolTip.PlacementTarget = this;
            ToolTip = _toolTip;
        }

        public static readonly DependencyProperty ViewModeProperty =
            DependencyProperty.Register(
                "ViewMode",
                typeof(GenomicViewMode),
                typeof(SampleLinePlotControl),
                new FrameworkPropertyMetadata(GenomicViewMode.StructureView,
                    FrameworkPropertyMetadataOptions.AffectsMeasure |
                    FrameworkPropertyMetadataOptions.AffectsRender));

        public static readonly DependencyProperty PCProperty =
            DependencyProperty.Register(
                "PC",
                typeof(PsrClusterVM),
                typeof(SampleLinePlotControl),
                new FrameworkPropertyMetadata(null,
                    FrameworkPropertyMetadataOptions.AffectsMeasure |
                    FrameworkPropertyMetadataOptions.AffectsRender));

        /// <summary>
        /// The -1 default means no viewport was supplied; OnRender then uses the control's own
        /// width as the viewport.
        /// </summary>
        public static readonly DependencyProperty ViewportWidthProperty =
            DependencyProperty.Register(
                "ViewportWidth",
                typeof(double),
                typeof(SampleLinePlotControl),
                new FrameworkPropertyMetadata(-1.0,
                    FrameworkPropertyMetadataOptions.AffectsMeasure |
                    FrameworkPropertyMetadataOptions.AffectsArrange |
                    FrameworkPropertyMetadataOptions.AffectsRender));

        public static readonly DependencyProperty HorizontalOffsetProperty =
            DependencyProperty.Register(
                "HorizontalOffset",
                typeof(double),
                typeof(SampleLinePlotControl),
                new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.AffectsRender));

        public static readonly DependencyProperty ScaleProperty =
            DependencyProperty.Register(
                "Scale",
                typeof(double),
                typeof(SampleLinePlotControl),
                new FrameworkPropertyMetadata(1.0,
                    FrameworkPropertyMetadataOptions.AffectsMeasure |
                    FrameworkPropertyMetadataOptions.AffectsRender));

        public static readonly DependencyProperty SamplesProperty =
            DependencyProperty.Register(
                "Samples",
                typeof(SampleTrackVM[]),
                typeof(SampleLinePlotControl),
                new FrameworkPropertyMetadata(null,
                    FrameworkPropertyMetadataOptions.AffectsMeasure |
                    FrameworkPropertyMetadataOptions.AffectsRender));

        /// <summary>
        /// This flag is read only in OnGraphMouseMove, so changing it needs no layout or render
        /// pass.
        /// </summary>
        public static readonly DependencyProperty ShowToolTipProperty =
           DependencyProperty.Register(
               "ShowToolTip",
               typeof(bool),
               typeof(SampleLinePlotControl),
               new FrameworkPropertyMetadata(true));

        public SampleTrackVM[] Samples
        {
            get { return (SampleTrackVM[])GetValue(SamplesProperty); }
            set { SetValue(SamplesProperty, value); }
        }

        public double ViewportWidth
        {
            get { return (double)GetValue(ViewportWidthProperty); }
            set { SetValue(ViewportWidthProperty, value); }
        }

        public double HorizontalOffset
        {
            get { return (double)GetValue(HorizontalOffsetProperty); }
            set { SetValue(HorizontalOffsetProperty, value); }
        }

        public double Scale
        {
            get { return (double)GetValue(ScaleProperty); }
            set { SetValue(ScaleProperty, value); }
        }

        public GenomicViewMode ViewMode
        {
            get { return (GenomicViewMode)GetValue(ViewModeProperty); }
            set { SetValue(ViewModeProperty, value); }
        }

        public PsrClusterVM PC
        {
            get { return (PsrClusterVM)GetValue(PCProperty); }
            set { SetValue(PCProperty, value); }
        }

        public bool ShowToolTip
        {
            get { return (bool)GetValue(ShowToolTipProperty); }
            set { SetValue(ShowToolTipProperty, value); }
        }

        protected override void OnMouseLeave(MouseEventArgs e)
        {
            var vm = DataContext as GenomicVM;
            if (vm != null && vm.SampleView != null)
            {
                // Calling GetItemInfo with null here discards the result; it is called only for
                // any effect it has on the view model when the pointer leaves.
                vm.SampleView.GetItemInfo(null);
            }

            if (_toolTip.IsOpen)
            {
                _toolTip.IsOpen = false;
            }

            // Clearing the data as well as closing the tooltip stops the next open from briefly
            // showing the previous item.
            _toolTip.SetData(null);

            e.Handled = true;

            base.OnMouseLeave(e);
        }

        protected override void OnGraphMouseMove(MouseEventArgs e)
        {
            if (ShowToolTip)
            {
                var vm = DataContext as GenomicVM;

                if (vm != null && vm.SampleView != null)
                {
                    var point = e.GetPosition(this);

                    SampleDataVM closestVM;
                    // Find searches the hit rectangles recorded during the last render, so the
                    // tooltip always refers to what is currently drawn.
                    if (Find(point, LabelSize, out closestVM))
                    {
                        _toolTip.SetData(vm.SampleView.GetItemInfo(closestVM));
                        // The tooltip is placed 6 px right of and 20 px below the pointer so it
                        // does not sit under the cursor.
                        _toolTip.HorizontalOffset = point.X + 6;
                        _toolTip.VerticalOffset = point.Y + 20;
                        _toolTip.IsOpen = true;
                    }
                    else
                    {
                        _toolTip.IsOpen = false;
                        _toolTip.SetData(vm.SampleView.GetItemInfo(null));
                    }
                }
            }
        }

        protected override void OnLassoCompleted(List<SampleDataVM> lassoItems)
        {
            var vm = DataContext as GenomicVM;
            if (vm != null && vm.SampleView != null && lassoItems != null)
            {
                vm.SampleView.OnItemsSelected(lassoItems);
            }
        }

        protected override void OnItemClicked(SampleDataVM item)
        {
            var vm = DataContext as GenomicVM;
            if (vm != null && vm.SampleView != null && item != null)
            {
                // A single clicked item goes through the same selection call as a lasso, wrapped
                // as a one-element sequence.
                vm.SampleView.OnItemsSelected(item.ToEnumerable());
            }
        }

        /// <summary>
        /// The desired width is the cluster length in bases for the current view mode times Scale,
        /// and the desired height is whatever height is offered. The local named height holds the
        /// width and the one named width holds the height, as the returned Size(height, width)
        /// shows. For example, 500 bases at Scale 2 gives 1000 px wide. Either value becomes 0 when
        /// infinite.
        /// </summary>
        protected override Size MeasureOverride(Size availableSize)
        {
            PsrClusterVM pc = PC;

            long basesCount = (pc == null) ? 0 : pc.GetLength(ViewMode);

            double width = availableSize.Height;
            if (double.IsInfinity(width))
            {
                width = 0;
            }

            double height = basesCount * Scale;
            if (double.IsInfinity(height))
            {
                height = 0;
            }

            return new Size(height, width);
        }

        protected override void OnDragStart()
        {
            // The tooltip is closed and emptied when a drag starts, so it does not stay over a
            // lasso in progress.
            _toolTip.IsOpen = false;
            _toolTip.SetData(null);

            base.OnDragStart();
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            try
            {
                // The hit list is cleared before any early return, so Find cannot match dots from
                // an earlier frame that is no longer drawn.
                _locations.Clear();

                GenomicViewMode viewMode = ViewMode;

                double width = (double)ActualWidth;
                double height = (double)ActualHeight;
                if (width < 5 || height < 5)
                {
                    return;
                }

                double scale = Scale;
                if (double.IsInfinity(scale) || scale <= 0)
                {
                    return;
                }

                double viewportWidth = ViewportWidth;
                if (viewportWidth < 0)
                {
                    viewportWidth = width;
                }

                if (viewportWidth <= 1)
                {
                    return;
                }

                double horizOffset = HorizontalOffset;

                // horizontalStart is the bitmap's left edge in control coordinates: one pixel left
                // of the floored offset minus the left margin, clamped at 0. Only the visible part
                // of a possibly very wide control is rasterised.
                double horizontalStart = Math.Max(0, Math.Floor(horizOffset) - 1 - VisualizationConstants.Genomic_Track_LeftMargin);
                // Bitmap width spans from horizontalStart to just past the viewport's right edge.
                // For example, offset 0 and viewport 800 give ceil(801) - 0 + 1 = 802 px.
                int bitmapWidth = (int)(Math.Ceiling(horizOffset + viewportWidth + 1) - horizontalStart + 1);
                int bitmapHeight = (int)Math.Floor(height);

                var samples = Samples;

                GraphRange range = RangeY;

                // A flat y range is rejected here because fQ1 below divides by Max - Min.
                if (bitmapWidth <= 0 || bitmapHeight < TICK_COUNT || scale <= 0 ||
                    samples == null || samples.Length == 0 || range.Max == range.Min)
                {
                    return;
                }

                // fQ1 converts signal units to pixels, and y = (Max - value) * fQ1 puts Max at the
                // top and Min at the bottom. For range 0..10 and 200 px, fQ1 is 20 and a value of
                // 7.5 maps to y 50.
                double fQ1 = bitmapHeight / (range.Max - range.Min);
                double tickSeparation = (range.Max - range.Min) / TICK_COUNT;

                // The grid lines run across the visible viewport, starting at the left margin
                // relative to the scroll offset, not across the whole bitmap.
                double lowerLeftX = horizOffset - VisualizationConstants.Genomic_Track_LeftMargin;

                double lowerRightX = Math.Round(lowerLeftX + viewportWidth);
                lowerLeftX = Math.Round(lowerLeftX);

                // Draw the ticks.
                for (int i = 1; i < TICK_COUNT; i++)
                {
                    // Only inner lines are drawn here (i = 1..3), because the frame drawn at the
                    // end covers the top and bottom. For range 0..8 the lines sit at scores 6, 4
                    // and 2.
                    double sortedScoreForTick = range.Max - (tickSeparation * i);
                    int tickY = (int)Math.Round((range.Max - sortedScoreForTick) * fQ1);

                    drawingContext.DrawLine(
                        ResourceUtils.LightGrayPen,
                        new Point(lowerLeftX + 0.5, tickY + 0.5),
                        new Point(lowerRightX + 0.5, tickY + 0.5));
                }

                BitmapSource bImg;

                // Both GDI+ objects are disposed when the block ends, even if drawing throws.
                using (System.Drawing.Bitmap img = new System.Drawing.Bitmap(bitmapWidth, bitmapHeight))
                using (System.Drawing.Graphics graph = System.Drawing.Graphics.FromImage(img))
                {
                    int nSamples = samples.Length;
                    // The PSR count is taken from the first sample, so every sample must have at
                    // least that many PSR slots, or indexing below goes out of range.
                    int maxPsrsCount = samples[0].PSRs.Length;

                    // Rendering quality goes down as the sample count goes up: high quality below
                    // the lower threshold, high speed above the upper one, and antialiasing in
                    // between.
                    if (nSamples < VisualizationConstants.HIGH_QUALITY_SAMPLE_THRESHOLD)
                    {
                        graph.PixelOffsetMode = PixelOffsetMode.HighQuality;
                        graph.SmoothingMode = SmoothingMode.HighQuality;
                    }
                    else if (nSamples > VisualizationConstants.LOW_QUALITY_SAMPLE_THRESHOLD)
                    {
                        graph.PixelOffsetMode = PixelOffsetMode.HighSpeed;
                        graph.SmoothingMode = SmoothingMode.HighSpeed;
                    }
                    else
                    {
                        graph.SmoothingMode = SmoothingMode.AntiAlias;
                    }

                    // Holds one entry per sample position and PSR. An entry stays null where the
                    // PSR has no data, and DrawLine skips those.
                    var locations = new Tuple<SampleDataVM, System.Drawing.Point>[nSamples, maxPsrsCount];

                    bool hasNonFilteredSamples = false;
                    bool hasSelectedSamples = false;

                    // draw the lines iterating in this order for better performance.
                    for (int s = 0; s < nSamples; s++)
                    {
                        var sample = samples[s];

                        if (!sample.SampleRow.PassedFilter)
                        {
                            hasNonFilteredSamples = true;
                        }

                        if (sample.SampleRow.IsSelected)
                        {
                            hasSelectedSamples = true;
                        }

                        int sampleIndex = sample.SampleIndex;

                        for (int p = 0; p < maxPsrsCount; p++)
                        {
                            var psrvm = sample.PSRs[p];
                            var psr = psrvm.PSR;

                            if (psr.HasData && psr.SampleSignals != null)
                            {
                                // Signals are indexed by the sample's own SampleIndex, not by its
                                // position in the samples array.
                                float value = psr.SampleSignals[sampleIndex];

                                int x, y;

                                y = (int)Math.Round((range.Max - value) * fQ1);

                                LocationInfo location = PsrClusterControl.GetLocation(psr, viewMode, scale);

                                // X comes from the PSR's layout position for this view mode and
                                // scale, shifted into bitmap coordinates by subtracting
                                // horizontalStart.
                                x = (int)Math.Round(location.X - horizontalStart);

                                int barWidth = (int)Math.Round(location.Width);
                                if (barWidth < 1)
                                {
                                    barWidth = 1;
                                }

                                // The point sits at the horizontal centre of the PSR's bar. Bars
                                // narrower than a pixel are treated as 1 px wide, so the point
                                // stays on the bar's left pixel.
                                System.Drawing.Point pt = new System.Drawing.Point(x + barWidth / 2, y);

                                locations[s, p] = new Tuple<SampleDataVM, System.Drawing.Point>(psrvm, pt);
                            }
                        }
                    }

                    // Later passes paint over earlier ones, so filtered-out lines go underneath
                    // and selected lines go on top.
                    if (hasNonFilteredSamples)
                    {
                        foreach (var sample in samples)
                        {
                            if (!sample.SampleRow.PassedFilter)
                            {
                                DrawLine(locations, sample, bitmapWidth, horizontalStart, graph);
                            }
                        }
                    }

                    foreach (var sample in samples)
                    {
                        if (sample.SampleRow.PassedFilter && !sample.SampleRow.IsSelected)
                        {
                            DrawLine(locations, sample, bitmapWidth, horizontalStart, graph);
                        }
                    }

                    if (hasSelectedSamples)
                    {
                        foreach (var sample in samples)
                        {
                            if (sample.SampleRow.IsSelected)
                            {
                                DrawLine(locations, sample, bitmapWidth, horizontalStart, graph);
                            }
                        }
                    }

                    // The HBITMAP is deleted in finally, so the GDI handle is released even if
                    // creating the BitmapSource throws.
                    var bitmap = img.GetHbitmap();
                    try
                    {
                        bImg = Imaging.CreateBitmapSourceFromHBitmap(bitmap, IntPtr.Zero,
                                Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
                    }
                    finally
                    {
                        DeleteObject(bitmap);
                    }
                }

                // Freezing the converted image makes it read-only so WPF can use it without change
                // tracking.
                bImg.Freeze();

                // Drawing the image at horizontalStart reverses the shift applied to every x, so
                // the lines line up with their PSRs in control coordinates.
                drawingContext.DrawImage(bImg, new Rect(horizontalStart, 0, bImg.Width, bImg.Height));

                // Draw the y axis values.
                for (int i = 0; i <= TICK_COUNT; i++)
                {
                    // Labels cover all five levels, including Max at the top and Min at the
                    // bottom, and are placed 3 px inside the viewport's left edge.
                    var sortedScoreForTick = range.Max - (tickSeparation * i);

                    var ttText = GetText(TACLibrary.Utils.RoundDoubleToString(sortedScoreForTick), Brushes.Gray);
                    double formatedScoreY = (range.Max - sortedScoreForTick) * fQ1;

                    drawingContext.DrawText(ttText, new Point(horizOffset - VisualizationConstants.Genomic_Track_LeftMargin + 3, formatedScoreY));
                }

                // The frame outlines the visible viewport, not the whole control, and its edges
                // stand in for the top and bottom grid lines.
                drawingContext.DrawRectangle(null, ResourceUtils.LightGrayPen,
                    new Rect(Math.Round(horizOffset - VisualizationConstants.Genomic_Track_LeftMargin) + 0.5, 0.5, Math.Floor(viewportWidth), Math.Floor(height)));
            }
            catch
            { }
        }

        /// <param name="locations">[NSamples, PsrCount]</param>
        /// <param name="sample">a sample row</param>
        private void DrawLine(Tuple<SampleDataVM, System.Drawing.Point>[,] locations, SampleTrackVM sample,
            int bitmapWidth, double horizontalStart, System.Drawing.Graphics graphics)
        {
            // Picks the pen by priority: selected first, then filtered out, then the sample's own
            // pen. The method then walks the sample's PSRs, joining consecutive points that have
            // data and recording each dot drawn.
            int sampleIndex = sample.SampleIndex;

            System.Drawing.Pen pen;

            if (sample.SampleRow.IsSelected)
            {
                pen = _selectionPen;
            }
            else if (!sample.SampleRow.PassedFilter)
            {
                pen = _filteredLineColor;
            }
            else
            {
                pen = sample.Pen;
            }

            System.Drawing.Point? lastPoint = null;

            for (int p = 0; p < sample.PSRs.Length; p++)
            {
                // Entries are read by the sample's SampleIndex, while OnRender filled the array by
                // the sample's position in the samples array.
                var location = locations[sampleIndex, p];

                if (location != null)
                {
                    var currentPoint = location.Item2;

                    // Points left of the bitmap are not drawn. They still become lastPoint, so the
                    // segment entering from the left edge is drawn when the next point is in
                    // range.
                    if (InRange(currentPoint, lastPoint, bitmapWidth))
                    {
                        // draw line
                        if (lastPoint != null)
                        {
                            graphics.DrawLine(pen, lastPoint.Value, currentPoint);
                        }

                        // draw point
                        System.Drawing.Rectangle rect = new System.Drawing.Rectangle(currentPoint.X - 2, currentPoint.Y - 2, 4, 4);
                        // A 4x4 dot centred on the point is filled with the pen's brush, so the
                        // dot takes the line's colour.
                        graphics.FillEllipse(pen.Brush, rect);

                        // add to locations
                        _locations.Add(new Tuple<SampleDataVM, System.Drawing.Rectangle, System.Drawing.Point>(sample.PSRs[p],
                            new System.Drawing.Rectangle((int)(rect.X + horizontalStart), rect.Y, rect.Width, rect.Height),
                            new System.Drawing.Point((int)(currentPoint.X + horizontalStart), currentPoint.Y)));
                    }

                    // lastPoint advances past points that were not drawn, and PSRs without data
                    // are skipped, so lines bridge gaps between PSRs that have data.
                    lastPoint = currentPoint;
                }
            }
        }

        /// <summary> Returns if the point is inside the graph bitmap.
        /// Returns true if the current point is inside the target area or the point next to it is.
        /// Either way there should be something we can draw </summary>
        private bool InRange(System.Drawing.Point currentPoint, System.Drawing.Point? lastPoint, int bitmapWidth)
        {
            // Rules, with bitmapWidth 802: X = -3 gives false; X = 400 gives true; X = 850 after a
            // point at 790 gives true, so the segment leaving the right edge is drawn; X = 900
            // after 850 gives false.
            if (currentPoint.X < 0)
            {
                return false;
            }

            if (currentPoint.X >= 0 && currentPoint.X <= bitmapWidth)
            {
                return true;
            }

            if (currentPoint.X >= bitmapWidth && lastPoint != null)
            {
                if (lastPoint.Value.X <= bitmapWidth)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Labels use size 11, display-mode text formatting and a single line, with the typeface
        /// captured in the constructor.
        /// </summary>
        private FormattedText GetText(string text, Brush brush)
        {
            return new FormattedText(text, System.Globalization.CultureInfo.CurrentUICulture,
                FlowDirection.LeftToRight, _typeFace, 11, brush, null, TextFormattingMode.Display)
            {
                MaxLineCount = 1
            };
        }

        protected override void DrawGraphics(System.Drawing.Graphics graphics, int width, int height)
        {
        }
    }
}
