/*
 * Overlays a gray diagonal hatch on a pathway element whose gene is currently filtered out. The
 * adorner reads the element's bounds and text label from the adorned control and subscribes weakly
 * to the filtration provider's FilterChanged. Each change toggles visibility and redraws. OnRender
 * fills the element's rectangle with a tiled brush built from frozen line geometry.
 */
using System;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;
using Pathways.Elements;
using Pathways.UI.Controls;
using TACResources.DataSources;

namespace TACViewerLibrary.Graph.WikiPathways.Plugins
{
    public class FiltrationAdorner : Adorner {
        private readonly GenesFiltrationProvider _filtrationProvider;
        private readonly string _gene;
        private Rect _bounds;

        public FiltrationAdorner(GenesFiltrationProvider filtrationProvider, UIElement adornedElement) : base(adornedElement) {
            _filtrationProvider = filtrationProvider;

            // The adorned element must implement IPathwayControl and its Element must be an
            // IShapeElement, or these casts throw.
            var element = ((IPathwayControl)adornedElement).Element;
            var shape = (IShapeElement)element;
            ToolTip = "GraphId: " + shape.GraphId;

            Width = element.Bounds.Width;
            Height = element.Bounds.Height;
            // Hit testing is off so clicks and hovers reach the underlying pathway control.
            IsHitTestVisible = false;
            _gene = shape.TextLabel;

            // A weak handler lets the adorner be collected even though the provider outlives it.
            WeakEventManager<GenesFiltrationProvider, EventArgs>
                .AddHandler(filtrationProvider, "FilterChanged", FiltrationProviderOnFilterChanged);
            // Visible means "filtered out": the hatch marks genes excluded by the current filter.
            Visibility = _filtrationProvider.IsFilteredOut(_gene) ? Visibility.Visible : Visibility.Collapsed;

            // Bounds are captured once in local coordinates starting at the origin, so later
            // resizing of the element does not change the hatch area.
            _bounds = new Rect(new Point(0, 0), new Size(element.Bounds.Width, element.Bounds.Height));
        }

        private void FiltrationProviderOnFilterChanged (object sender, EventArgs eventArgs) {
            Visibility = _filtrationProvider.IsFilteredOut(_gene) ? Visibility.Visible : Visibility.Collapsed;
            InvalidateVisual();
        }

        protected override void OnRender (DrawingContext drawingContext) {
            var w = _bounds.Width;
            var h = _bounds.Height;

            var geometry = CreateHatchedGeometry(w, h);
            var pen = CreatePen();
            var brush = CreateDrawingBrush(new GeometryDrawing(null, pen, geometry));
            // The brush viewport covers the whole rectangle as a single tile, so the hatch drawing
            // is scaled uniformly onto the bounds.
            drawingContext.DrawRectangle(brush, null, _bounds);
        }

        protected override void OnVisualParentChanged (DependencyObject oldParent) {
            base.OnVisualParentChanged(oldParent);
            // Re-runs layout once the adorner is attached to or removed from an adorner layer.
            InvalidateMeasure();
            InvalidateArrange();
        }

        #region helpers

        private static DrawingBrush CreateDrawingBrush (Drawing geoDrawing) {
            var brush = new DrawingBrush()
            {
                TileMode = TileMode.Tile,
                Stretch = Stretch.Uniform,
                Viewport = new Rect(0, 0, 1, 1),
                Drawing = geoDrawing
            };
            // Frozen brushes, pens and geometries are immutable and cheaper to render.
            brush.Freeze();
            return brush;
        }

        private static Pen CreatePen () {
            var pen = new Pen(Brushes.Gray, 1)
            {
                StartLineCap = PenLineCap.Triangle,
                EndLineCap = PenLineCap.Triangle
            };

            pen.Freeze();
            return pen;
        }

        private static GeometryGroup CreateHatchedGeometry (double w, double h) {
            var group = new GeometryGroup();
            var lastY = w + h;

            // Each step walks a diagonal 10 units further, from the top or right edge to the left
            // or bottom edge. For w=30 and h=20: y=10 draws (10,0)-(0,10), y=30 draws
            // (30,0)-(10,20), and y=40 draws (30,10)-(20,20), the last step before w+h=50.
            for (var y = 10; y < lastY; y += 10) {
                var start = new Point(y < w ? y : w, y < w ? 0 : y - w);
                var end = new Point(y < h ? 0 : y - h, y < h ? y : h);
                group.Children.Add(CreateLine(start, end));
            }

            group.Freeze();
            return group;
        }

        private static Geometry CreateLine (Point start, Point end) {
            var line = new LineGeometry(start, end);
            line.Freeze();
            return line;
        }

        #endregion
    }
}
