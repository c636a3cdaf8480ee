/*
 * Draws a shaded column behind each selected PSR of the bound PsrClusterVM at its position for the
 * current view mode, scale and horizontal scroll offset. Every dependency property is registered
 * with AffectsRender, so changing any of them, the integer RefreshFlag included, runs OnRender
 * again. A selected junction shades each flanking PSR it has, and a selected PSR shades itself.
 * Columns span the full height and may reach into the margins.
 */
using System;
using System.Windows;
using System.Windows.Media;
using TACViewerLibrary.AltSplice.GenomicView;

namespace TACViewerLibrary.AltSplice
{
    /// <summary>
    /// Renders the selected regions in the PSR cluster
    /// </summary>
    public class RegionSelectionControl : FrameworkElement
    {
        public RegionSelectionControl()
        {
            // Hit testing is off, so clicks pass through this overlay to the elements beneath it.
            this.IsHitTestVisible = false;
        }

        /// <summary>
        /// One static brush is shared by every instance.
        /// </summary>
        private static Brush _selectionBrush = Brushes.PaleTurquoise;
        public static readonly DependencyProperty ViewModeProperty = DependencyProperty.Register("ViewMode", typeof(GenomicViewMode), typeof(RegionSelectionControl), new FrameworkPropertyMetadata(GenomicViewMode.StructureView, FrameworkPropertyMetadataOptions.AffectsRender));
        public static readonly DependencyProperty ScaleProperty = DependencyProperty.Register("Scale", typeof(double), typeof(RegionSelectionControl), new FrameworkPropertyMetadata(1.0, FrameworkPropertyMetadataOptions.AffectsRender));
        public static readonly DependencyProperty PCProperty = DependencyProperty.Register("PC", typeof(PsrClusterVM), typeof(RegionSelectionControl), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender));
        public static readonly DependencyProperty HorizontalOffsetProperty = DependencyProperty.Register("HorizontalOffset", typeof(double), typeof(RegionSelectionControl), new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.AffectsRender));
        /// <summary>
        /// Drawing never reads this value; setting a different number only forces a redraw.
        /// </summary>
        public static readonly DependencyProperty RefreshFlagProperty = DependencyProperty.Register("RefreshFlag", typeof(int), typeof(RegionSelectionControl), new FrameworkPropertyMetadata((int)0, FrameworkPropertyMetadataOptions.AffectsRender));

        public GenomicViewMode ViewMode
        {
            get
            {
                return (GenomicViewMode)this.GetValue(ViewModeProperty);
            }
            set
            {
                this.SetValue(ViewModeProperty, value);
            }
        }

        public double Scale
        {
            get
            {
                return (double)this.GetValue(ScaleProperty);
            }
            set
            {
                this.SetValue(ScaleProperty, value);
            }
        }

        public PsrClusterVM PC
        {
            get
            {
                return (PsrClusterVM)this.GetValue(PCProperty);
            }
            set
            {
                this.SetValue(PCProperty, value);
            }
        }
        public int RefreshFlag
        {
            get
            {
                return (int)this.GetValue(RefreshFlagProperty);
            }
            set
            {
                this.SetValue(RefreshFlagProperty, value);
            }
        }

        public double HorizontalOffset
        {
            get
            {
                return (double)this.GetValue(HorizontalOffsetProperty);
            }
            set
            {
                this.SetValue(HorizontalOffsetProperty, value);
            }
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            PsrClusterVM pc = this.PC;
            double scale = this.Scale;
            double horizontalOffset = this.HorizontalOffset;
            double viewportWidth = this.RenderSize.Width, viewportHeight = this.RenderSize.Height;
            GenomicViewMode viewMode = this.ViewMode;
            // Nothing is drawn without a cluster or with a scale, width or height of zero or less.
            if (pc == null || scale <= 0 || viewportHeight <= 0 || viewportWidth <= 0) return;

            if (pc.SelectedItems.Count > 0)
            {
                //Clip the rectangle
                {
                    Thickness margin = this.Margin;
                    Size size = this.RenderSize;

                    // The clip is widened by the margins on every side, so shading can spill into
                    // them instead of stopping at the render bounds.
                    drawingContext.PushClip(new RectangleGeometry(new Rect(-margin.Left, -margin.Top, size.Width + margin.Left + margin.Right, margin.Top + size.Height + margin.Bottom)));
                }

                // start and end bound the span a rectangle must touch to be drawn; with
                // Margin.Left 89, Margin.Right 25 and width 500 they are -89 and 614.
                double start = -this.Margin.Left;
                double end = this.Margin.Left + this.RenderSize.Width + this.Margin.Right;

                foreach (ProbesetVM probeset in pc.SelectedItems)
                {
                    if (probeset is JucVM)
                    {
                        JucVM juc = (JucVM)probeset;
                        if (juc.LeftPsr != null)
                        {
                            DrawRect(drawingContext, juc.LeftPsr, viewMode, scale, horizontalOffset, viewportHeight, start, end);
                        }
                        if (juc.RightPsr != null)
                        {
                            DrawRect(drawingContext, juc.RightPsr, viewMode, scale, horizontalOffset, viewportHeight, start, end);
                        }
                    }
                    else if (probeset is PsrVM)
                    {
                        PsrVM psr = (PsrVM)probeset;
                        DrawRect(drawingContext, psr, viewMode, scale, horizontalOffset, viewportHeight, start, end);
                    }
                }
                // This Pop pairs with the PushClip above and is reached only when that clip was
                // pushed.
                drawingContext.Pop();
            }
            
        }
        /// <summary>
        /// Takes the PSR's x and width from PsrClusterControl.GetLocation, shifts x left by the
        /// scroll offset and rounds both up to whole pixels.
        /// </summary>
        private void DrawRect(DrawingContext drawingContext, PsrVM psr, GenomicViewMode viewMode, double scale, double horizontalOffset, double viewportHeight, double start, double end)
        {
            LocationInfo location = PsrClusterControl.GetLocation(psr, viewMode, scale);
            double width = Math.Ceiling(location.Width);
            double left = Math.Ceiling(location.X - horizontalOffset);
            double right = left + width;

            // A rectangle is drawn when its left or right edge lies in start..end, or when it
            // covers the whole span; with start -89, left -200 and width 100 give right -100,
            // which fails all three tests, so nothing is drawn.
            if ((left >= start && left <= end) ||
                (right >= start && right <= end) || 
                (left <= start && right >= end))
            {
                drawingContext.DrawRectangle(_selectionBrush, null, new Rect(left, 0, width, viewportHeight));
            }
           
        }
    }
}
