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
        /// The pen and brushes are frozen so they can be shared across all instances and threads.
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
            // Keeps the overlay from intercepting mouse events meant for the control beneath it.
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
            var top = p1.Y;
            var bottom = p2.Y;

            if (bottom < top)
            {
                var temp = bottom;
                bottom = top;
                top = temp;
            }

            var width = this.ActualWidth;
            if (double.IsNaN(width) || double.IsInfinity(width))
            {
                width = 0;
            }

            // The rectangle always spans the full width and covers only the dragged rows. The
            // half-pixel offset aligns the 1-pixel dashed edge to device pixels so it renders
            // sharply.
            _rect = new Rect(0.5, top + 0.5, Math.Round(width), Math.Round(bottom - top));

            this.InvalidateVisual();
        }
    }
}
