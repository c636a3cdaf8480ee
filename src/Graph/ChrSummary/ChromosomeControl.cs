/*
 * Draws one chromosome's fold-change values as a strip of vertical bars or short markers, with an
 * optional chromosome outline and cut-off scale, and turns clicks on the drawn marks into a
 * bubbling ItemClicked event. MeasureOverride asks for the viewport width divided by
 * PercentageToShow. OnRender recomputes the same pixels-per-base scale, paints only the horizontal
 * slice around HorizontalOffset into a WriteableBitmap, and places that bitmap at the slice's left
 * edge. Each painted mark is recorded in _dataPoints with its rectangle in control coordinates,
 * and OnMouseLeftButtonUp searches that list, so hit testing follows the most recent render.
 * Values come from FCColumn for each entry of Chromosome.DataCollection, and every setting arrives
 * through dependency properties that re-measure or re-render the control.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using TACLibrary;
using TACLibrary.Table;
using TACResources;

#endregion

namespace TACViewerLibrary.Graph.ChrSummary
{
    public class ChromosomeControl : Control
    {
        // Clickable regions
        private List<Tuple<Rect, ChrDataVM>> _dataPoints;

        // Graphic stuff
        private readonly Typeface _typeface;
        /// <summary>
        /// ConvertColor packs these fixed colors into the int form the bitmap drawing calls take.
        /// Silver outlines the chromosome, light gray marks points that failed the filter, and
        /// magenta marks selected rows, overriding every color property.
        /// </summary>
        private readonly int _chrLineColor = Colors.Silver.ConvertColor();
        private readonly int _filteredColor = Colors.LightGray.ConvertColor();
        private readonly int _selectionColor = Colors.Magenta.ConvertColor();

        /// <summary>
        /// Raised once for each hit mark when the left button is released; the args carry the
        /// clicked ChrDataVM as their source.
        /// </summary>
        public static readonly RoutedEvent ItemClickedEvent =
            EventManager.RegisterRoutedEvent("ItemClicked", RoutingStrategy.Bubble,
                typeof(RoutedEventHandler), typeof(ChromosomeControl));

        /// <summary>
        /// Constructor
        /// </summary>
        public ChromosomeControl()
        {
            // The typeface is captured once from the font properties current at construction, so
            // later changes to FontFamily, FontStyle, FontWeight or FontStretch do not reach the
            // labels built by GetText.
            _typeface = new Typeface(FontFamily, FontStyle, FontWeight, FontStretch);
        }

        #region Measuring and Layout

        // Always want to be as big as the visible window
        // unless no viewport is defined (viewportWidth < 0)
        protected override Size MeasureOverride(Size constraint)
        {
            double width = constraint.Width;
            double height = constraint.Height;

            // Infinite constraints fall back to zero so the control never reports an infinite
            // desired size.
            if (double.IsInfinity(width))
            {
                width = 0;
            }

            if (double.IsInfinity(height))
            {
                height = 0;
            }

            double viewportWidth = ViewportWidth;
            double percentageToShow = PercentageToShow;

            // With the default ViewportWidth of -1, or a non-positive percentage, the constraint
            // size is kept.
            if (viewportWidth > 0 && percentageToShow > 0)
            {
                // scale is pixels per base, so width works out to viewportWidth /
                // percentageToShow: an 800-pixel viewport showing 0.25 of the range asks for 3200
                // pixels whatever Range.Length is. A zero-length range makes scale infinite, and
                // the constraint width is kept.
                double scale = viewportWidth / Range.Length / percentageToShow;

                if (!double.IsInfinity(scale))
                {
                    width = scale * Range.Length;
                }
            }

            return new Size(width, height);
        }

        #endregion

        #region Clicking

        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            // _dataPoints is rebuilt at the start of every render and left empty when OnRender
            // returns early, so a click after a skipped render finds nothing.
            if (_dataPoints != null && _dataPoints.Count > 0)
            {
                Point point = e.GetPosition(this);

                // Every rectangle containing the point raises its own event, so overlapping marks
                // each report the click, in drawing order: filtered-out points, then passed
                // points, then selected rows.
                foreach (Tuple<Rect, ChrDataVM> pair in _dataPoints)
                {
                    Rect rect = pair.Item1;

                    // Edges are inclusive, matching the inclusive width and height that
                    // FillDataPointRect stores.
                    if (point.X >= rect.Left && point.X <= rect.Right &&
                        point.Y >= rect.Top && point.Y <= rect.Bottom)
                    {
                        RaiseEvent(new RoutedEventArgs(ItemClickedEvent, pair.Item2));
                        // The event is marked handled only when at least one mark was hit, so
                        // clicks on empty space pass on to other handlers; the base call runs in
                        // both cases.
                        e.Handled = true;
                    }
                }
            }

            base.OnMouseLeftButtonUp(e);
        }

        /// <summary>
        /// CLR wrapper over ItemClickedEvent so handlers can be attached with += or in XAML.
        /// </summary>
        public event RoutedEventHandler ItemClicked
        {
            add { AddHandler(ItemClickedEvent, value); }
            remove { RemoveHandler(ItemClickedEvent, value); }
        }

        #endregion

        #region Rendering

        protected override void OnRender(DrawingContext drawingContext)
        {
            // Clear data points
            _dataPoints = new List<Tuple<Rect, ChrDataVM>>();

            // Properties
            ChromosomeVM chromosome = Chromosome;
            double actualWidth = ActualWidth;
            double actualHeight = ActualHeight;
            ITableColumn<float> fcColumn = FCColumn;

            // Nothing is drawn, and no clickable marks exist, until a chromosome and a fold-change
            // column are set and the control is at least 2 by 5 pixels.
            if (chromosome == null || actualWidth < 2 || actualHeight < 5 || fcColumn == null)
            {
                return;
            }

            double viewportWidth = ViewportWidth;
            double percentageToShow = PercentageToShow;

            // A negative ViewportWidth means no viewport was supplied, so the whole rendered width
            // counts as visible. A non-positive percentage also takes this branch but then makes
            // baseScale infinite or negative and stops at the check below.
            if (viewportWidth < 0 || percentageToShow <= 0)
            {
                viewportWidth = actualWidth;
            }

            if (viewportWidth <= 1)
            {
                return;
            }

            GenomicPosition range = Range;

            // Draw everything relative to this value
            double baseScale = viewportWidth / range.Length / percentageToShow;

            // baseScale is pixels per base over the full range. With a 1000-pixel viewport, a
            // 50,000,000-base range and PercentageToShow 0.5 it is 1000 / 50,000,000 / 0.5 =
            // 0.00004, so the range spans 2000 pixels. A zero-length range gives infinity and a
            // negative percentage gives a negative scale; both stop rendering here.
            if (double.IsInfinity(baseScale) || baseScale <= 0)
            {
                return;
            }

            double horizontal = HorizontalOffset;

            // Limit the horizontal start and stop, since we only want to draw
            // the data points that are visible, or at least a couple of pixels
            // off the viewport
            double horizontalStart = Math.Max(0, Math.Floor(horizontal) - 1);
            // The slice runs from one pixel before the offset to one pixel past the viewport's
            // right edge, never below zero. Offset 250.4 with an 800-pixel viewport gives start
            // 249 and stop 1052, so the bitmap is 804 pixels wide and is drawn at x = 249. Every
            // bitmap x is control x minus horizontalStart.
            double horizontalStop = Math.Ceiling(horizontal + viewportWidth + 1);

            // Create bitmap
            int width = (int)(horizontalStop - horizontalStart + 1);
            int height = (int)Math.Floor(actualHeight);

            // Height is rounded up to an even number so the halves above and below the zero line
            // match: an ActualHeight of 37.6 floors to 37 and becomes 38, one pixel taller than
            // the control.
            if (height % 2 != 0)
            {
                height += 1;
            }

            if (width <= 0 || height < 4 || baseScale <= 0)
            {
                return;
            }

            // Height of the positive and negative FC bars
            int maxBarHeight = height / 2;

            // maxBarHeight is the pixel length of a bar at or beyond the cut-off. Row maxBarHeight
            // is the base of positive bars, and negative bars start one row below it.
            if (maxBarHeight <= 0)
            {
                return;
            }

            // FC cut off
            float fcCutOff = Math.Abs(FCCutOff);

            // Only the magnitude of FCCutOff is used, and zero falls back to 4, so GetBarHeight
            // never divides by zero.
            if (fcCutOff <= 0f)
            {
                fcCutOff = 4f;
            }

            // FC label
            string fcLabel = fcCutOff.ToString();

            bool useLog2 = UseLog2;

            // Create bitmap
            WriteableBitmap bitmap = BitmapFactory.New(width, height);

            // Lock bitmap for direct access
            bitmap.LockBitmapContext();

            // Every bitmap write happens between LockBitmapContext and ReleaseBitmapContext. The
            // finally block releases the context even when drawing throws, and this must happen
            // before the bitmap is frozen and drawn.
            try
            {
                // Chromosome border
                if (DrawChrBorder)
                {
                    // With both centromere bands present the outline is split into one rectangle
                    // from the chromosome start to Acen1's start (FirstHalf), one from Acen2's end
                    // to the chromosome end (SecondHalf), and a pinch across the centromere.
                    // ChromosomeVM.Initialize sets FirstHalf and SecondHalf together with Acen1
                    // and Acen2, which is what the .Value accesses depend on.
                    if (chromosome.Acen1 != null && chromosome.Acen2 != null)
                    {
                        // Chromosome with centromere, pinched in the middle

                        // Upper half
                        DrawRect(chromosome.FirstHalf.Value, range.Start, baseScale, horizontalStart,
                            horizontalStop, bitmap, _chrLineColor);

                        // Lower half
                        DrawRect(chromosome.SecondHalf.Value, range.Start, baseScale, horizontalStart,
                            horizontalStop, bitmap, _chrLineColor);

                        // Centromere
                        double x1 = GetX(chromosome.Acen1.Position.Start, range.Start, baseScale);
                        // x1 and x3 are the outer edges of the centromere, and x2, the end of the
                        // first band, is where the pinch narrows to the midline.
                        double x2 = GetX(chromosome.Acen1.Position.End, range.Start, baseScale);
                        double x3 = GetX(chromosome.Acen2.Position.End, range.Start, baseScale);

                        // The pinch is skipped only when it lies wholly outside the drawn slice.
                        if (!(x1 > horizontalStop || x3 < horizontalStart))
                        {
                            int x1_int = (int)Math.Round(x1 - horizontalStart);
                            int x2_int = (int)Math.Round(x2 - horizontalStart);
                            int x3_int = (int)Math.Round(x3 - horizontalStart);

                            // The four antialiased lines run from the top and bottom at x1 in to
                            // the midline at x2, then back out to the top and bottom at x3, giving
                            // the outline its narrow waist.
                            bitmap.DrawLineAa(x1_int, 0, x2_int, height / 2, _chrLineColor);
                            bitmap.DrawLineAa(x1_int, height, x2_int, height / 2, _chrLineColor);
                            bitmap.DrawLineAa(x2_int, height / 2, x3_int, 0, _chrLineColor);
                            bitmap.DrawLineAa(x2_int, height / 2, x3_int, height, _chrLineColor);
                        }
                    }
                    else
                    {
                        // Normal chromosome
                        DrawRect(chromosome.Position, range.Start, baseScale, horizontalStart,
                            horizontalStop, bitmap, _chrLineColor);
                    }
                }

                // FC cut off line
                if (DrawFCCutOff)
                {
                    // The zero line starts just right of the label column drawn later: 3 pixels of
                    // margin, the width of the negative cut-off label, then 3 more, which is where
                    // the separator bracket goes. Both follow HorizontalOffset, so they stay at
                    // the viewport's left edge while scrolling.
                    FormattedText text = GetText("-" + fcLabel, 11);

                    var x = Math.Round(horizontal + 3 + 3 + text.Width);

                    // This line goes straight to the DrawingContext rather than into the bitmap,
                    // across the slice at the bitmap's vertical middle, and the bitmap is drawn
                    // after it. The +0.5 puts the one-pixel pen on pixel centers.
                    drawingContext.DrawLine(ResourceUtils.GrayPen, new Point(x + 0.5, height / 2 + 0.5),
                         new Point(Math.Round(horizontalStop) + 0.5, height / 2 + 0.5));
                }

                // Chromosome data
                int upColor = UpColor.ConvertColor();
                int downColor = DownColor.ConvertColor();
                int posColor = PosColor.ConvertColor();
                int negColor = NegColor.ConvertColor();
                bool colorByStrand = ColorByStrand;
                bool drawBar = DrawBar;
                // Three passes over DataCollection set the stacking order: points that failed the
                // filter (only when ShowFilteredOnly is false), then points that passed, then
                // selected rows. Later passes paint over earlier ones and also come later in
                // _dataPoints. hasSelectedRows lets the third pass run only when one of the first
                // two met a selected row.
                bool hasSelectedRows = false;

                // Draw non-significant data points first
                if (!ShowFilteredOnly)
                {
                    // Selected rows are skipped in every pass but the last, whatever their filter
                    // state.
                    foreach (ChrDataVM data in chromosome.DataCollection)
                    {
                        if (data.Row.IsSelected)
                        {
                            hasSelectedRows = true;
                            continue;
                        }

                        if (data.Row.PassedFilter)
                        {
                            continue;
                        }

                        DrawDataPoint(data, fcColumn, horizontalStart, horizontalStop, range, baseScale,
                            maxBarHeight, fcCutOff, useLog2, upColor, downColor, posColor, negColor,
                            colorByStrand, drawBar, bitmap);
                    }
                }

                // Draw significant data points on top
                foreach (ChrDataVM data in chromosome.DataCollection)
                {
                    // This pass also flags selected rows, since the first pass does not run when
                    // ShowFilteredOnly is true.
                    if (data.Row.IsSelected)
                    {
                        hasSelectedRows = true;
                        continue;
                    }

                    if (!data.Row.PassedFilter)
                    {
                        continue;
                    }

                    DrawDataPoint(data, fcColumn, horizontalStart, horizontalStop, range, baseScale,
                        maxBarHeight, fcCutOff, useLog2, upColor, downColor, posColor, negColor,
                        colorByStrand, drawBar, bitmap);
                }

                // Draw selected rows on top of everything
                if (hasSelectedRows)
                {
                    foreach (ChrDataVM data in chromosome.DataCollection)
                    {
                        if (!data.Row.IsSelected)
                        {
                            continue;
                        }

                        DrawDataPoint(data, fcColumn, horizontalStart, horizontalStop, range, baseScale,
                            maxBarHeight, fcCutOff, useLog2, upColor, downColor, posColor, negColor,
                            colorByStrand, drawBar, bitmap);
                    }
                }
            }
            catch
            {
            }
            finally
            {
                // This will unlock the bitmap context
                bitmap.ReleaseBitmapContext();
            }

            // Make chromosome image final
            bitmap.Freeze();

            // Draw chromosome image
            drawingContext.DrawImage(bitmap,
                new Rect(horizontalStart, 0, bitmap.Width, bitmap.Height));

            // FC value labels
            if (DrawFCCutOff && actualHeight > 15)
            {
                // Labels appear only when the control is taller than 15 pixels. From top to bottom
                // they read the cut-off, 0 and the negative cut-off. The leading space stands
                // where the minus sign goes, so the three labels line up.
                FormattedText fcText1 = GetText(" " + fcLabel, 11);
                FormattedText fcText2 = GetText(" 0", 11);
                FormattedText fcText3 = GetText("-" + fcLabel, 11);

                // The separator's x is set from the width of the negative label.
                double fcTextWidth = fcText3.Width;

                // x follows HorizontalOffset, so the labels stay 3 pixels inside the left edge of
                // the visible viewport while the view scrolls.
                var x = Math.Round(horizontal + 3);
                // Each label is centered on its own y. The top label's center is half its height
                // down, so it touches y = 0. The middle label sits on the bitmap's midline. The
                // bottom label ends at the even-rounded height.
                var y1Left = Math.Round(fcText1.Height / 2);
                var y2Left = bitmap.Height / 2;
                var y3Left = Math.Round(height - fcText3.Height / 2);

                drawingContext.DrawText(fcText1, new Point(x, y1Left - fcText1.Height / 2));
                drawingContext.DrawText(fcText2, new Point(x, y2Left - fcText2.Height / 2));
                drawingContext.DrawText(fcText3, new Point(x, y3Left - fcText3.Height / 2));

                // Lines that separate labels from the image
                x = Math.Round(x + fcTextWidth + 3);

                Pen pen = ResourceUtils.GrayPen;

                // A vertical line from the top label's center to the bottom label's center, with
                // 5-pixel ticks at each end, separates the labels from the plot; +0.5 keeps the
                // one-pixel pen on pixel centers.
                drawingContext.DrawLine(pen, new Point(x + 0.5, y1Left + 0.5), new Point(x + 0.5, y3Left + 0.5));
                drawingContext.DrawLine(pen, new Point(x + 0.5, y1Left + 0.5), new Point(x + 5 + 0.5, y1Left + 0.5));
                drawingContext.DrawLine(pen, new Point(x + 0.5, y3Left + 0.5), new Point(x + 5 + 0.5, y3Left + 0.5));
            }
        }

        /// <summary>
        /// Builds single-line black text in the typeface captured at construction, formatted for
        /// the current UI culture.
        /// </summary>
        private FormattedText GetText(string text, double fontSize)
        {
            return new FormattedText(text, System.Globalization.CultureInfo.CurrentUICulture,
                FlowDirection.LeftToRight, _typeface, fontSize, Brushes.Black)
            { MaxLineCount = 1 };
        }

        /// <summary>
        /// Paints one data point into the bitmap and records its hit rectangle. Rows with no value
        /// in fcColumn are skipped and get no clickable area.
        /// </summary>
        private void DrawDataPoint(ChrDataVM data, ITableColumn<float> fcColumn, double horizontalStart,
            double horizontalStop, GenomicPosition range, double scale, int maxBarHeight,
            float fcCutOff, bool useLog2, int upColor, int downColor, int posColor, int negColor,
            bool colorByStrand, bool drawBar, WriteableBitmap bitmap)
        {
            // Get value
            float value;

            if (!fcColumn.TryGetValue(data.Row.RowIndex, out value))
            {
                return;
            }

            // With UseLog2 the value passes through Utils.LinearToLog before it is compared with
            // zero, scaled against the cut-off and used to pick the up or down color.
            if (useLog2)
            {
                value = Utils.LinearToLog(value);
            }

            // Calculate x
            double x1 = GetX(data.Position.Start, range.Start, scale);
            double x2 = GetX(data.Position.End, range.Start, scale);

            // Points entirely outside the slice are skipped; partly visible ones are clipped to it
            // next.
            if (x1 > horizontalStop || x2 < horizontalStart)
            {
                return;
            }

            // Limit x
            x1 = Math.Max(x1, horizontalStart); // Max x
            x2 = Math.Min(x2, horizontalStop); // Max x

            // Draw rect
            int x1_int = (int)Math.Round(x1 - horizontalStart);
            int x2_int = (int)Math.Round(x2 - horizontalStart);

            // Every mark is at least two pixels wide: a point narrower than a pixel at this scale,
            // say x1 = 40 and x2 = 40, gets x2 = 41.
            if (x2_int - x1_int + 1 < 2)
            {
                x2_int = x1_int + 1;
            }

            int color;

            // Color order of precedence: selection, then filtered-out gray, then strand when
            // ColorByStrand is set (Revert takes NegColor, any other strand PosColor), otherwise
            // the sign of the value, with zero counting as up.
            if (data.Row.IsSelected)
            {
                color = _selectionColor; // Selection color
            }
            else if (!data.Row.PassedFilter)
            {
                color = _filteredColor; // Filtered color
            }
            else if (colorByStrand)
            {
                color = (data.Strand == Strand.Revert) ? negColor : posColor; // Color based on strand
            }
            else
            {
                color = (value >= 0) ? upColor : downColor; // Color based on value
            }

            int barHeight;

            if (drawBar)
            {
                // Draw bar
                barHeight = GetBarHeight(maxBarHeight, value, fcCutOff);

                // Bars grow from the zero line. With maxBarHeight 19, cut-off 4 and value 1,
                // GetBarHeight gives 5, so a positive bar fills rows 14 to 19, and a value of -1
                // fills rows 20 to 25.
                if (value >= 0)
                {
                    // Positive
                    barHeight = maxBarHeight - barHeight;

                    FillDataPointRect(data, bitmap, x1_int, barHeight,
                        x2_int, maxBarHeight, color, horizontalStart);
                }
                else
                {
                    // Negative
                    barHeight = maxBarHeight + 1 + barHeight;

                    FillDataPointRect(data, bitmap, x1_int, maxBarHeight + 1,
                        x2_int, barHeight, color, horizontalStart);
                }
            }
            else
            {
                // Draw line
                barHeight = GetBarHeight(maxBarHeight, value, fcCutOff);

                // Marker mode draws a fixed 10-pixel-tall block whose outer edge sits where the
                // bar's tip would be: with the same numbers, value 1 fills rows 14 to 24 and value
                // -1 fills rows 15 to 25.
                if (value >= 0)
                {
                    // Positive
                    barHeight = maxBarHeight - barHeight;

                    FillDataPointRect(data, bitmap, x1_int, barHeight,
                        x2_int, barHeight + 10, color, horizontalStart);
                }
                else
                {
                    // Negative
                    barHeight = maxBarHeight + 1 + barHeight - 10;

                    FillDataPointRect(data, bitmap, x1_int, barHeight,
                        x2_int, barHeight + 10, color, horizontalStart);
                }
            }
        }

        /// <summary>
        /// Fills the mark and stores its rectangle in control coordinates by adding horizontalStart
        /// back. Width and height count both end pixels, so a mark filled from x 10 to 11 is stored
        /// as 2 pixels wide.
        /// </summary>
        private void FillDataPointRect(ChrDataVM data, WriteableBitmap bitmap, int x1, int y1,
            int x2, int y2, int color, double horizontalStart)
        {
            // Draw rect
            bitmap.FillRectangle(x1, y1, x2, y2, color);

            // Create clickable rect
            _dataPoints.Add(new Tuple<Rect, ChrDataVM>(
                new Rect(horizontalStart + x1, y1, (x2 - x1 + 1), (y2 - y1 + 1)), data));
        }

        /// <summary>
        /// Scales |foldChange| linearly up to the cut-off and clamps at maxHeight, and any value,
        /// zero included, gets at least 1 pixel. With maxHeight 19 and cut-off 4, a value of 1
        /// gives round(4.75) = 5, and a value of 10 gives 19.
        /// </summary>
        private int GetBarHeight(int maxHeight, float foldChange, float maxFoldChange)
        {
            float ratio = Math.Abs(foldChange) / maxFoldChange;

            if (ratio > 1)
            {
                ratio = 1;
            }

            int barHeight = (int)Math.Round(maxHeight * ratio);

            if (barHeight < 1)
            {
                barHeight = 1;
            }

            return barHeight;
        }

        /// <summary>
        /// Converts a base position to an unclipped x in full-range pixels; positions before the
        /// range start give a negative x.
        /// </summary>
        private double GetX(long position, long start, double scale)
        {
            return (position - start) * scale;
        }

        /// <summary>
        /// Draws an outline rectangle over the bitmap's full height for a genomic interval. The
        /// ends are clamped to 2 pixels beyond the slice, not to its edges, so the side of an
        /// interval cut by the slice falls at x = -2 or past the bitmap's right edge, outside the
        /// image.
        /// </summary>
        private void DrawRect(GenomicPosition position, long start, double scale, double horizontalStart,
            double horizontalStop, WriteableBitmap bitmap, int color)
        {
            // Get x
            double x1 = GetX(position.Start, start, scale);
            double x2 = GetX(position.End, start, scale);

            // Verify if the x are visible
            if (x1 > horizontalStop || x2 < horizontalStart)
            {
                return;
            }

            x1 = Math.Max(x1, horizontalStart - 2); // Start
            x2 = Math.Min(x2, horizontalStop + 2); // Stop

            // Draw rect
            int x1_int = (int)Math.Round(x1 - horizontalStart);
            int x2_int = (int)Math.Round(x2 - horizontalStart);

            bitmap.DrawRectangle(x1_int, 0, x2_int, bitmap.PixelHeight, color);
        }

        /// <summary>
        /// Draws a horizontal stroke for a genomic interval at row y, clips it to the slice, then
        /// passes the bitmap x values to the overload below.
        /// </summary>
        private void DrawLine(GenomicPosition position, long start, double scale, double horizontalStart,
            double horizontalStop, WriteableBitmap bitmap, int y, int thickness, int color)
        {
            // Get x
            double x1;
            double x2 = GetX(position.End, start, scale);

            x1 = GetX(position.Start, start, scale);

            // Verify if the x are visible
            if (x1 > horizontalStop || x2 < horizontalStart)
            {
                return;
            }

            x1 = Math.Max(x1, horizontalStart); // Start
            x2 = Math.Min(x2, horizontalStop); // Stop

            // Draw line
            int x1_int = (int)Math.Round(x1 - horizontalStart);
            int x2_int = (int)Math.Round(x2 - horizontalStart);

            DrawLine(x1_int, x2_int, bitmap, y, thickness, color);
        }

        /// <summary>
        /// A thickness of 1 draws a plain line; thicker strokes fill rows y through y + thickness -
        /// 1.
        /// </summary>
        private void DrawLine(int x1_int, int x2_int, WriteableBitmap bitmap, int y, int thickness, int color)
        {
            if (thickness == 1)
            {
                bitmap.DrawLine(x1_int, y, x2_int, y, color);
            }
            else
            {
                bitmap.FillRectangle(x1_int, y, x2_int, y + thickness - 1, color);
            }
        }

        #endregion

        #region Dependency Properties

        #region ViewportWidth

        public double ViewportWidth
        {
            get { return (double)GetValue(ViewportWidthProperty); }
            set { SetValue(ViewportWidthProperty, value); }
        }

        /// <summary>
        /// The default of -1 means no viewport: MeasureOverride keeps the constraint width, and
        /// OnRender treats the whole ActualWidth as visible.
        /// </summary>
        public static readonly DependencyProperty ViewportWidthProperty =
            DependencyProperty.Register("ViewportWidth", typeof(double),
                typeof(ChromosomeControl), new FrameworkPropertyMetadata(-1d,
                    FrameworkPropertyMetadataOptions.AffectsMeasure |
                    FrameworkPropertyMetadataOptions.AffectsArrange |
                    FrameworkPropertyMetadataOptions.AffectsRender));

        #endregion

        #region HorizontalOffset

        public double HorizontalOffset
        {
            get { return (double)GetValue(HorizontalOffsetProperty); }
            set { SetValue(HorizontalOffsetProperty, value); }
        }

        /// <summary>
        /// Left edge of the visible viewport in control pixels. It picks the slice OnRender paints
        /// and pins the labels. It only re-renders, since the desired size does not depend on it.
        /// </summary>
        public static readonly DependencyProperty HorizontalOffsetProperty =
            DependencyProperty.Register("HorizontalOffset", typeof(double),
                typeof(ChromosomeControl), new FrameworkPropertyMetadata(0d,
                    FrameworkPropertyMetadataOptions.AffectsRender));

        #endregion

        #region Range

        public GenomicPosition Range
        {
            get { return (GenomicPosition)GetValue(RangeProperty); }
            set { SetValue(RangeProperty, value); }
        }

        /// <summary>
        /// The genomic interval mapped across the full width. GetX measures from its Start and the
        /// scale divides by its Length, so it affects measure as well as render.
        /// </summary>
        public static readonly DependencyProperty RangeProperty =
            DependencyProperty.Register("Range", typeof(GenomicPosition),
                typeof(ChromosomeControl), new FrameworkPropertyMetadata(new GenomicPosition(),
                    FrameworkPropertyMetadataOptions.AffectsMeasure |
                    FrameworkPropertyMetadataOptions.AffectsArrange |
                    FrameworkPropertyMetadataOptions.AffectsRender));

        #endregion

        #region RefreshFlag

        public int RefreshFlag
        {
            get { return (int)GetValue(RefreshFlagProperty); }
            set { SetValue(RefreshFlagProperty, value); }
        }

        /// <summary>
        /// This control never reads the value; setting a new one only forces OnRender through
        /// AffectsRender.
        /// </summary>
        public static readonly DependencyProperty RefreshFlagProperty =
            DependencyProperty.Register("RefreshFlag", typeof(int),
                typeof(ChromosomeControl), new FrameworkPropertyMetadata(0,
                    FrameworkPropertyMetadataOptions.AffectsRender));



        #endregion

        #region Chromosome

        public ChromosomeVM Chromosome
        {
            get { return (ChromosomeVM)GetValue(ChromosomeProperty); }
            set { SetValue(ChromosomeProperty, value); }
        }

        public static readonly DependencyProperty ChromosomeProperty =
            DependencyProperty.Register("Chromosome", typeof(ChromosomeVM),
                typeof(ChromosomeControl), new FrameworkPropertyMetadata(null,
                    FrameworkPropertyMetadataOptions.AffectsMeasure |
                    FrameworkPropertyMetadataOptions.AffectsArrange |
                    FrameworkPropertyMetadataOptions.AffectsRender));

        #endregion

        #region FCColumn

        public ITableColumn<float> FCColumn
        {
            get { return (ITableColumn<float>)GetValue(FCColumnProperty); }
            set { SetValue(FCColumnProperty, value); }
        }

        /// <summary>
        /// Float column looked up by each data row's RowIndex; rows with no value are not drawn,
        /// and null draws nothing at all.
        /// </summary>
        public static readonly DependencyProperty FCColumnProperty =
            DependencyProperty.Register("FCColumn", typeof(ITableColumn<float>),
                typeof(ChromosomeControl), new FrameworkPropertyMetadata(null,
                    FrameworkPropertyMetadataOptions.AffectsRender));

        #endregion

        #region DrawBar

        public bool DrawBar
        {
            get { return (bool)GetValue(DrawBarProperty); }
            set { SetValue(DrawBarProperty, value); }
        }

        /// <summary>
        /// True draws bars from the zero line; false draws 10-pixel markers at the bar tip.
        /// </summary>
        public static readonly DependencyProperty DrawBarProperty =
            DependencyProperty.Register("DrawBar", typeof(bool),
                typeof(ChromosomeControl), new FrameworkPropertyMetadata(true,
                    FrameworkPropertyMetadataOptions.AffectsRender));

        #endregion

        #region FCCutOff

        public float FCCutOff
        {
            get { return (float)GetValue(FCCutOffProperty); }
            set { SetValue(FCCutOffProperty, value); }
        }

        /// <summary>
        /// The fold change that fills a full half-height. OnRender uses its absolute value and
        /// replaces zero with 4.
        /// </summary>
        public static readonly DependencyProperty FCCutOffProperty =
            DependencyProperty.Register("FCCutOff", typeof(float),
                typeof(ChromosomeControl), new FrameworkPropertyMetadata(4f,
                    FrameworkPropertyMetadataOptions.AffectsRender));

        #endregion

        #region UpColor

        public Color UpColor
        {
            get { return (Color)GetValue(UpColorProperty); }
            set { SetValue(UpColorProperty, value); }
        }

        /// <summary>
        /// Used for values at or above zero when ColorByStrand is false.
        /// </summary>
        public static readonly DependencyProperty UpColorProperty =
            DependencyProperty.Register("UpColor", typeof(Color),
                typeof(ChromosomeControl), new FrameworkPropertyMetadata(Colors.Red,
                    FrameworkPropertyMetadataOptions.AffectsRender));

        #endregion

        #region DownColor

        public Color DownColor
        {
            get { return (Color)GetValue(DownColorProperty); }
            set { SetValue(DownColorProperty, value); }
        }

        /// <summary>
        /// Used for negative values when ColorByStrand is false.
        /// </summary>
        public static readonly DependencyProperty DownColorProperty =
            DependencyProperty.Register("DownColor", typeof(Color),
                typeof(ChromosomeControl), new FrameworkPropertyMetadata(Colors.Green,
                    FrameworkPropertyMetadataOptions.AffectsRender));

        #endregion

        #region ShowFilteredOnly

        public bool ShowFilteredOnly
        {
            get { return (bool)GetValue(ShowFilteredOnlyProperty); }
            set { SetValue(ShowFilteredOnlyProperty, value); }
        }

        /// <summary>
        /// The default of true skips points whose row did not pass the filter; selected rows are
        /// drawn either way.
        /// </summary>
        public static readonly DependencyProperty ShowFilteredOnlyProperty =
            DependencyProperty.Register("ShowFilteredOnly", typeof(bool),
                typeof(ChromosomeControl), new FrameworkPropertyMetadata(true,
                    FrameworkPropertyMetadataOptions.AffectsRender));

        #endregion

        #region PercentageToShow

        public double PercentageToShow
        {
            get { return (double)GetValue(PercentageToShowProperty); }
            set { SetValue(PercentageToShowProperty, value); }
        }

        /// <summary>
        /// Share of the range that fits in the viewport: 1 fits the whole range, and 0.25 makes the
        /// control four times the viewport width.
        /// </summary>
        public static readonly DependencyProperty PercentageToShowProperty =
            DependencyProperty.Register("PercentageToShow", typeof(double),
                typeof(ChromosomeControl), new FrameworkPropertyMetadata(1d,
                    FrameworkPropertyMetadataOptions.AffectsMeasure |
                    FrameworkPropertyMetadataOptions.AffectsArrange |
                    FrameworkPropertyMetadataOptions.AffectsRender));

        #endregion

        #region DrawChrBorder

        public bool DrawChrBorder
        {
            get { return (bool)GetValue(DrawChrBorderProperty); }
            set { SetValue(DrawChrBorderProperty, value); }
        }

        public static readonly DependencyProperty DrawChrBorderProperty =
            DependencyProperty.Register("DrawChrBorder", typeof(bool),
                typeof(ChromosomeControl), new FrameworkPropertyMetadata(true,
                    FrameworkPropertyMetadataOptions.AffectsRender));

        #endregion

        #region DrawFCCutOff

        public bool DrawFCCutOff
        {
            get { return (bool)GetValue(DrawFCCutOffProperty); }
            set { SetValue(DrawFCCutOffProperty, value); }
        }

        /// <summary>
        /// Defaults to false. When true it draws the zero line and, above 15 pixels of height, the
        /// cut-off labels and bracket.
        /// </summary>
        public static readonly DependencyProperty DrawFCCutOffProperty =
            DependencyProperty.Register("DrawFCCutOff", typeof(bool),
                typeof(ChromosomeControl), new FrameworkPropertyMetadata(false,
                    FrameworkPropertyMetadataOptions.AffectsRender));

        #endregion

        #region UseLog2

        public bool UseLog2
        {
            get { return (bool)GetValue(UseLog2Property); }
            set { SetValue(UseLog2Property, value); }
        }

        public static readonly DependencyProperty UseLog2Property =
            DependencyProperty.Register("UseLog2", typeof(bool),
                typeof(ChromosomeControl), new FrameworkPropertyMetadata(false,
                    FrameworkPropertyMetadataOptions.AffectsRender));

        #endregion

        #region ColorByStrand

        public bool ColorByStrand
        {
            get { return (bool)GetValue(ColorByStrandProperty); }
            set { SetValue(ColorByStrandProperty, value); }
        }

        /// <summary>
        /// Defaults to true, so UpColor and DownColor apply only once it is turned off.
        /// </summary>
        public static readonly DependencyProperty ColorByStrandProperty =
            DependencyProperty.Register("ColorByStrand", typeof(bool),
                typeof(ChromosomeControl), new FrameworkPropertyMetadata(true,
                    FrameworkPropertyMetadataOptions.AffectsRender));

        #endregion

        #region PosColor

        public Color PosColor
        {
            get { return (Color)GetValue(PosColorProperty); }
            set { SetValue(PosColorProperty, value); }
        }

        /// <summary>
        /// Used for every strand other than Strand.Revert when ColorByStrand is true.
        /// </summary>
        public static readonly DependencyProperty PosColorProperty =
            DependencyProperty.Register("PosColor", typeof(Color),
                typeof(ChromosomeControl), new FrameworkPropertyMetadata(Colors.RoyalBlue,
                    FrameworkPropertyMetadataOptions.AffectsRender));

        #endregion

        #region NegColor

        public Color NegColor
        {
            get { return (Color)GetValue(NegColorProperty); }
            set { SetValue(NegColorProperty, value); }
        }

        /// <summary>
        /// Used for Strand.Revert when ColorByStrand is true.
        /// </summary>
        public static readonly DependencyProperty NegColorProperty =
            DependencyProperty.Register("NegColor", typeof(Color),
                typeof(ChromosomeControl), new FrameworkPropertyMetadata(Colors.Orange,
                    FrameworkPropertyMetadataOptions.AffectsRender));

        #endregion

        #endregion
    }
}
