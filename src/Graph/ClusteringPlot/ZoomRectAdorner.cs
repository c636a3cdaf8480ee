/*
 * Draws the semi-transparent, dashed selection band over a control during a drag-to-zoom. Callers
 * set the band from two points, either as a full-width vertical span or as a full-height
 * horizontal span, and read it back with GetRect. Each set triggers a redraw.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Documents;



namespace TACViewerLibrary.Graph.ClusteringPlot
{
    public class ZoomRectAdorner : Adorner
    {
        private Rect _rect = Rect.Empty;

        static private readonly Pen _pen;
        static private readonly Brush _brush;

        /// <summary>
        /// The pen and brush are frozen once and shared by every instance, since frozen WPF objects
        /// can't change afterwards.
        /// </summary>
        static ZoomRectAdorner()
        {
            var brush = new SolidColorBrush(Colors.Tomato);
            brush.Freeze();

            _pen = new Pen(brush, 1.0);
            _pen.DashStyle = new DashStyle(new double[] { 4.0, 4.0 }, 0);
            _pen.Freeze();

            _brush = new SolidColorBrush(Color.FromArgb(80, 255, 0, 0));
            _brush.Freeze();
        }

        public ZoomRectAdorner(UIElement adornedElement) : base(adornedElement)
        {
            // Not hit-testable, so the band never takes mouse events away from the control
            // underneath.
            this.IsHitTestVisible = false;
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            if (!_rect.IsEmpty)
            {
                drawingContext.DrawRectangle(_brush, _pen, _rect);
            }
        }

        public Rect GetRect()
        {
            return _rect;
        }

        public void SetPoints(Point p1, Point p2)
        {
            // Only the Y values are used, and they are ordered so that dragging upward works.
            // Points at Y 50 and 20 give a band starting at 20.5 with height 30 across the whole
            // rounded width.
            var top = p1.Y;
            var bottom = p2.Y;

            if (bottom < top)
            {
                var temp = bottom;
                bottom = top;
                top = temp;
            }

            var width = this.ActualWidth;
            // A NaN or infinite width falls back to 0.
            if (double.IsNaN(width) || double.IsInfinity(width))
            {
                width = 0;
            }

            _rect = new Rect(0.5, top + 0.5, Math.Round(width), Math.Round(bottom - top));

            this.InvalidateVisual();
        }

        /// <summary>
        /// The left and right edges of the band set by SetPoints(double, double).
        /// </summary>
        public double X1 { get; private set; }
        public double X2 { get; private set; }

        /// <summary>
        /// The horizontal form: the rectangle spans the full height and covers only the dragged
        /// columns, whichever way the drag went.
        /// </summary>
        public void SetPoints(double x1, double x2)
        {
            // Unlike the vertical form, this one records the edges: x1 80 and x2 30 give X1 30, X2
            // 80, and a rectangle starting at 30.5 with width 50.
            X1 = Math.Min(x1, x2);
            X2 = Math.Max(x1, x2);

            var height = this.ActualHeight;
            if (double.IsNaN(height) || double.IsInfinity(height))
            {
                height = 0;
            }

            _rect = new Rect(X1 + 0.5, 0.5, Math.Round(X2 - X1), Math.Round(height));

            this.InvalidateVisual();
        }
    }
}
