using System.Windows;
using System.Windows.Media;
using System.Windows.Shapes;

namespace TACViewerLibrary.Graph.WikiPathways.Plugins
{
    class HatchedRectangle : Shape
    {
        protected override Geometry DefiningGeometry
        {
            get
            {
                // Rebuilt on every access from the current ActualWidth and ActualHeight.
                return GetGeometry();
            }
        }

        private Geometry GetGeometry()
        {
            return CreateHatchedGeometry(ActualWidth, ActualHeight);
        }

        private static GeometryGroup CreateHatchedGeometry(double w, double h)
        {
            var geometryGroup = new GeometryGroup();

            double full = w + h;
            // Each line lies where x + y = i, for i = 10, 20 and so on below w + h. It runs from
            // the top or right edge to the left or bottom edge. Example: w = 30, h = 20, i = 25
            // gives a line from (25, 0) to (5, 20).
            for (int i = 10; i < full; i += 10)
            {
                var from = new Point(i < w ? i : w, i < w ? 0 : i - w);
                var to = new Point(i < h ? 0 : i - h, i < h ? i : h);
                geometryGroup.Children.Add(CreateLine(@from, to));
            }
            // The finished group is frozen, so it becomes immutable.
            geometryGroup.Freeze();
            return geometryGroup;
        }

        private static Geometry CreateLine(Point start, Point end)
        {
            var lineGeometry = new LineGeometry(start, end);
            var frozenLineGeometry = (Geometry)lineGeometry.GetAsFrozen();
            return frozenLineGeometry;
        }
    }
}
