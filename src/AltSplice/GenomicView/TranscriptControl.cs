/*
 * Renders a transcript as a row of exon boxes on a 12-pixel-high strip. Each box is filled with
 * the colours of the PSRs the exon intersects, joined to the previous box by a connector line and
 * labelled with the exon's index. Dependency properties feed the exon list, scale, view mode,
 * colour map and display mode into OnRender and MeasureOverride: a change to any of them repaints,
 * and Scale, ViewMode and PC also remeasure. Find maps a pointer x coordinate back to an exon. The
 * mouse handlers use it to raise ExonLeftClicked, to open an ExonContextMenu that keeps the exon
 * highlighted while open, and to place a tooltip the control opens and moves itself.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using TACResources;
using TACResources.ColorScale;

namespace TACViewerLibrary.AltSplice.GenomicView
{
    public class TranscriptControl : FrameworkElement
    {
        /// <summary>
        /// Shared by every instance and frozen in the static constructor, so it is immutable and
        /// can be reused in every render without change tracking.
        /// </summary>
        static Pen _pen;
        /// <summary>
        /// Fill drawn under every exon. It uses the same colour that OnRender treats as no data, so
        /// PSRs of that colour are skipped rather than painted over it.
        /// </summary>
        static Brush _exonBackgroundBrush;

        /// <summary>
        /// Exons whose context menu is open. OnMouseRightButtonUp enqueues one entry per menu it
        /// opens and menu_Closed dequeues one per menu closed. OnRender outlines every queued exon
        /// on top of the strip.
        /// </summary>
        private readonly Queue<ExonVM> _exonsToHighlight = new Queue<ExonVM>();

        /// <summary>
        /// Created once per control and assigned as its ToolTip; OnMouseMove sets its offsets,
        /// content, visibility and open state directly.
        /// </summary>
        private ToolTip _tooltip;
        private ExonToolTip _tooltipContent;

        /// <summary>
        /// Registers the routed event and the dependency properties. Scale, ViewMode and PC also
        /// carry AffectsMeasure because MeasureOverride derives the width from them; the others
        /// only change how the existing width is painted.
        /// </summary>
        static TranscriptControl()
        {
            ExonLeftClickedEvent = EventManager.RegisterRoutedEvent(
                "ExonLeftClicked", RoutingStrategy.Direct, typeof(RoutedEventHandler), typeof(TranscriptControl));

            ExonsProperty = DependencyProperty.Register(
                "Exons", typeof(List<ExonVM>), typeof(TranscriptControl),
                new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender));

            ScaleProperty = DependencyProperty.Register(
                "Scale", typeof(double), typeof(TranscriptControl),
                new FrameworkPropertyMetadata(1.0, FrameworkPropertyMetadataOptions.AffectsRender
                    | FrameworkPropertyMetadataOptions.AffectsMeasure));

            ViewModeProperty = DependencyProperty.Register(
                "ViewMode", typeof(GenomicViewMode), typeof(TranscriptControl),
                new FrameworkPropertyMetadata(GenomicViewMode.TruncatedView, FrameworkPropertyMetadataOptions.AffectsMeasure
                    | FrameworkPropertyMetadataOptions.AffectsRender));

            PCProperty = DependencyProperty.Register(
                "PC", typeof(PsrClusterVM), typeof(TranscriptControl),
                new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsMeasure
                    | FrameworkPropertyMetadataOptions.AffectsRender));

            ColorMapProperty = DependencyProperty.Register(
                "ColorMap", typeof(FloatColorMap), typeof(TranscriptControl),
                new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender));

            DisplayModeProperty = DependencyProperty.Register(
                "DisplayMode", typeof(int), typeof(TranscriptControl),
                new FrameworkPropertyMetadata(-1, FrameworkPropertyMetadataOptions.AffectsRender));

            // RefreshFlag is never read in this class; setting it to a new value only forces a
            // repaint through AffectsRender.
            RefreshFlagProperty = DependencyProperty.Register(
                "RefreshFlag", typeof(int), typeof(TranscriptControl),
                new FrameworkPropertyMetadata(0, FrameworkPropertyMetadataOptions.AffectsRender));

            _pen = new Pen(Brushes.Black, 1);
            _pen.Freeze();

            _exonBackgroundBrush = new SolidColorBrush(VisualizationConstants.NoDataOrNotExpressedColor);
            _exonBackgroundBrush.Freeze();
        }

        /// <summary>
        /// Placement Relative with this control as PlacementTarget makes the offsets set in
        /// OnMouseMove count from the control's top-left corner, so the tooltip can follow the
        /// pointer.
        /// </summary>
        public TranscriptControl()
        {
            _tooltipContent = new ExonToolTip();

            _tooltip = new ToolTip();
            _tooltip.Content = _tooltipContent;
            _tooltip.Placement = PlacementMode.Relative;
            _tooltip.PlacementTarget = this;

            this.ToolTip = _tooltip;
        }

        /// <summary>
        /// Picks a start and length in bases for the view mode and lets
        /// PsrClusterControl.GetLocation turn them into pixel X and Width. The truncated and
        /// genomic views share the exon's real length and differ only in start; any other mode uses
        /// the structure layout's own start and width. Find and both passes of OnRender go through
        /// here, so hit-testing uses the same spans that are drawn.
        /// </summary>
        private static LocationInfo GetLocation(ExonVM exon, GenomicViewMode viewMode, double scale)
        {
            long start, length;

            switch (viewMode)
            {
                case GenomicViewMode.TruncatedView:
                    start = exon.TruncatedPosition;
                    length = exon.Position.Length;
                    break;
                case GenomicViewMode.GenomicView:
                    start = exon.TruePosition;
                    length = exon.Position.Length;
                    break;
                default:
                    start = exon.StructurePosition;
                    length = exon.StructureWidth;
                    break;
            }

            return PsrClusterControl.GetLocation(start, length, scale);
        }

        /// <summary>
        /// Paints nothing unless Exons and ColorMap are set and Scale is positive. Exons are drawn
        /// in list order, and the highlight outlines are drawn after all of them, so the outlines
        /// lie on top of every box.
        /// </summary>
        protected override void OnRender(DrawingContext drawingContext)
        {
            var exons = Exons;
            var scale = Scale;
            var colorMap = ColorMap;
            var displayMode = DisplayMode;
            var viewMode = ViewMode;

            if ((exons != null) && (scale > 0) && (colorMap != null))
            {
                // Ceiling(5.5) + 0.5 = 6.5: the y of the connector line, near the middle of the
                // 11-pixel box and on a half pixel so the 1-pixel pen fills one whole pixel row.
                double signalHeight = Math.Ceiling(5.5) + 0.5;

                // previousStart holds the right edge (X + Width) of the previous exon, not its
                // start; first suppresses a connector before the first exon.
                bool first = true;
                double previousStart = 0;

                foreach (var exon in exons)
                {
                    var li = GetLocation(exon, viewMode, scale);
                    // The half-pixel shift in X and Y puts the 1-pixel outline drawn later on
                    // pixel centres; the box is 11 pixels high inside the 12-pixel strip set by
                    // MeasureOverride.
                    var rect = new Rect(li.X + 0.5, 0.5, li.Width, 11);
                    drawingContext.DrawRectangle(_exonBackgroundBrush, null, rect);

                    // Each PSR is drawn at its own location, which need not match the exon's box,
                    // and without the half-pixel shift.
                    foreach (var psr in exon.Intersections)
                    {
                        var color = psr.GetColor(colorMap, displayMode);
                        if (color != VisualizationConstants.NoDataOrNotExpressedColor)
                        {
                            var loc = PsrClusterControl.GetLocation(psr, viewMode, scale);
                            drawingContext.DrawRectangle(BrushDictionary.GetBrush(color), null,
                                new Rect(loc.X, 0, loc.Width, 11));
                        }
                    }

                    // The outline is drawn after the PSR fills so that no fill covers the border.
                    drawingContext.DrawRectangle(null, _pen, rect);

                    // A connector is drawn only when the gap from the previous right edge exceeds
                    // one pixel in either direction. For example, an edge at 40 and a next exon at
                    // 40.8 differ by 0.8, so no line is drawn; an edge at 40 and an exon at 55
                    // give a line at y 6.5 from 40.5 to 55.5.
                    if (!first && Math.Abs(previousStart - li.X) > 1)
                    {
                        drawingContext.DrawLine(_pen, new Point(previousStart + 0.5, signalHeight), new Point(li.X + 0.5, signalHeight));
                    }

                    DrawingContextTextHelper.DrawText(drawingContext, rect, exon.IndexString);

                    previousStart = li.X + li.Width;
                    first = false;
                }

                // Highlight rects use the unshifted X and Y and are passed through
                // BlockSelectionControl.GetHighlightRect before drawing with its pen.
                foreach (var exon in _exonsToHighlight)
                {
                    var li = GetLocation(exon, viewMode, scale);
                    var rect = new Rect(li.X, 0, li.Width, 11);
                    drawingContext.DrawRectangle(null, BlockSelectionControl.HighlightPen, BlockSelectionControl.GetHighlightRect(rect));
                }
            }
        }

        /// <summary>
        /// With Direct routing the event is raised only on this control, so handlers must be
        /// attached to the control itself rather than to an ancestor.
        /// </summary>
        public event RoutedEventHandler ExonLeftClicked
        {
            add { AddHandler(ExonLeftClickedEvent, value); }
            remove { RemoveHandler(ExonLeftClickedEvent, value); }
        }

        public static readonly RoutedEvent ExonLeftClickedEvent;

        public int RefreshFlag
        {
            get { return (int)base.GetValue(RefreshFlagProperty); }
            set { base.SetValue(RefreshFlagProperty, value); }
        }

        public static readonly DependencyProperty RefreshFlagProperty;


        public List<ExonVM> Exons
        {
            get { return (List<ExonVM>)GetValue(ExonsProperty); }
            set { SetValue(ExonsProperty, value); }
        }

        public static readonly DependencyProperty ExonsProperty;

        public double Scale
        {
            get { return (double)GetValue(ScaleProperty); }
            set { SetValue(ScaleProperty, value); }
        }

        public static readonly DependencyProperty ScaleProperty;

        public GenomicViewMode ViewMode
        {
            get { return (GenomicViewMode)GetValue(ViewModeProperty); }
            set { SetValue(ViewModeProperty, value); }
        }

        public static readonly DependencyProperty ViewModeProperty;

        public PsrClusterVM PC
        {
            get { return (PsrClusterVM)GetValue(PCProperty); }
            set { SetValue(PCProperty, value); }
        }

        public static readonly DependencyProperty PCProperty;

        public FloatColorMap ColorMap
        {
            get { return (FloatColorMap)GetValue(ColorMapProperty); }
            set { SetValue(ColorMapProperty, value); }
        }

        public static readonly DependencyProperty ColorMapProperty;

        public int DisplayMode
        {
            get { return (int)GetValue(DisplayModeProperty); }
            set { SetValue(DisplayModeProperty, value); }
        }

        public static readonly DependencyProperty DisplayModeProperty;

        /// <summary>
        /// Raises ExonLeftClicked with the hit ExonVM as the event's Source. The mouse event is
        /// marked handled only when an exon was hit, so clicks in gaps continue to other handlers.
        /// </summary>
        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            Point p = e.GetPosition(this);
            var exon = Find(p);
            if (exon != null)
            {
                e.Handled = true;
                this.RaiseEvent(new RoutedEventArgs(ExonLeftClickedEvent, exon));
            }

            base.OnMouseLeftButtonUp(e);
        }

        /// <summary>
        /// The context menu needs both a hit exon and PC; without PC the click is left unhandled
        /// and nothing is highlighted.
        /// </summary>
        protected override void OnMouseRightButtonUp(MouseButtonEventArgs e)
        {
            Point p = e.GetPosition(this);
            var exon = Find(p);
            if (exon != null)
            {
                var pc = PC;
                if (pc != null)
                {
                    e.Handled = true;
                    var menu = new ExonContextMenu(pc, exon);
                    menu.Closed += menu_Closed;
                    menu.PlacementTarget = this;
                    menu.IsOpen = true;

                    // Keeps the exon outlined while its menu is open; menu_Closed removes the
                    // entry again.
                    _exonsToHighlight.Enqueue(exon);
                    InvalidateVisual();
                }
            }

            base.OnMouseRightButtonUp(e);
        }

        /// <summary>
        /// Unsubscribes from the closed menu, removes the oldest queued highlight and repaints.
        /// Each menu opened added exactly one entry, so the queue shrinks back as menus close.
        /// </summary>
        void menu_Closed(object sender, RoutedEventArgs e)
        {
            var menu = sender as ExonContextMenu;
            if (menu != null)
            {
                menu.Closed -= menu_Closed;
                _exonsToHighlight.Dequeue();
                InvalidateVisual();
            }
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);

            // set tooltip location and contents
            var p = e.GetPosition(this);

            // The offsets count from the control because Placement is Relative; the extra 20
            // pixels keep the tooltip below the pointer.
            _tooltip.HorizontalOffset = p.X;
            _tooltip.VerticalOffset = p.Y + 20;

            var exon = Find(p);
            if (exon != null)
            {
                var pc = PC;
                if (pc != null)
                {
                    // Content is rebuilt only when the hovered exon's ID differs from the one
                    // shown, not on every mouse move.
                    if (_tooltipContent.ID != exon.ID)
                    {
                        _tooltipContent.SetContent(exon.ID, pc.GeneInfo.Chromosome,
                            exon.Position, pc.Strand);
                    }
                }

                // Opens only when tooltips are enabled on this control and the left button is up,
                // so the tooltip stays shut during a drag.
                if ((bool)GetValue(ToolTipService.IsEnabledProperty) && !_tooltip.IsOpen && (e.LeftButton == MouseButtonState.Released))
                {
                    _tooltip.IsOpen = true;
                }

                if (_tooltip.Visibility != Visibility.Visible)
                {
                    _tooltip.Visibility = Visibility.Visible;
                }
            }
            else
            {
                // Leaving every exon closes and collapses the tooltip; the visibility check above
                // makes it visible again on the next hit.
                if (_tooltip.IsOpen)
                {
                    _tooltip.IsOpen = false;
                    _tooltip.Visibility = Visibility.Collapsed;
                }
            }
        }

        protected override void OnMouseLeave(MouseEventArgs e)
        {
            base.OnMouseLeave(e);

            if (_tooltip.IsOpen)
            {
                _tooltip.IsOpen = false;
            }
        }

        // This prevents the default tool tip functionality from happening. 
        // Otherwise it is impossible to set the tool tip position.
        protected override void OnToolTipOpening(ToolTipEventArgs e)
        {
            e.Handled = true;
        }

        /// <summary>
        /// Returns the first exon in list order whose pixel span contains p.X, edges included; p.Y
        /// is ignored. Where two exons touch at one x, the earlier one wins. Returns null when
        /// Exons is null or nothing matches.
        /// </summary>
        private ExonVM Find(Point p)
        {
            var exons = Exons;
            var scale = Scale;
            var viewMode = ViewMode;

            if (exons != null)
            {
                foreach (var exon in exons)
                {
                    var li = GetLocation(exon, viewMode, scale);
                    if ((p.X >= li.X) && (p.X <= li.X + li.Width))
                    {
                        return exon;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Width is the cluster length for the current view mode times Scale, and height is a fixed
        /// 12; for example, length 2,000 at Scale 0.25 gives 500 x 12. Without PC the width is 0,
        /// and an infinite product also collapses to width 0.
        /// </summary>
        protected override Size MeasureOverride(Size availableSize)
        {
            var pc = this.PC;
            long length = pc == null ? 0 : pc.GetLength(this.ViewMode);
            var size = new Size(length * this.Scale, 12);

            if (Double.IsInfinity(size.Width))
            {
                return new Size(0, size.Height);
            }

            return size;
        }


    }
}
