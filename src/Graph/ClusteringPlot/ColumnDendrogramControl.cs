/*
 * Draws the column dendrogram into an offscreen bitmap and keeps a small hit area around each
 * merge point, so that clicks can be mapped back to a cluster. OnRender turns every column linkage
 * into a bracket of three lines and a label point, stores the hit squares in _clusterLocations,
 * then draws the bitmap. The mouse handlers and Find read that array, so they only find clusters
 * after a render has stored it. A left click forwards the hit linkage to the view model; a right
 * click opens a ColumnClusterContextMenu for it.
 */
using System;
using System.Collections.Generic;
using Point = System.Drawing.Point;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using TACResources.Chart;
using TACResources.ClusteredHeatmap;
using TACResources.Clustering;

namespace TACViewerLibrary.Graph.ClusteringPlot
{
    /// <summary>
    /// A control that draws a dendrogram for column clusters.
    /// </summary>
    public class ColumnDendrogramControl : ClusteringControlBase
    {
        /// <summary>
        /// ShowClusterNumber dependency property.
        /// </summary>
        public static readonly DependencyProperty ShowClusterNumberProperty = DependencyProperty.Register(nameof(ShowClusterNumber), typeof(bool), typeof(ColumnDendrogramControl), new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.AffectsRender));


        /// <summary>
        /// Get cluster locations.
        /// </summary>
        private Tuple<ClusterLinkage, Rect>[] _clusterLocations = null;


        /// <summary>
        /// Draw the clustering control at the current view port.
        /// </summary>
        /// <param name="drawingContext">Drawing context.</param>
        protected override void OnRender(DrawingContext drawingContext)
        {
            double actualWidth = ActualWidth;
            double actualHeight = ActualHeight;

            HierarchicalClusteringData data = Data;
            // Nothing is drawn for a zero-size control or empty data, and _clusterLocations then
            // keeps whatever the previous render stored.
            if (actualWidth <= 0 || actualHeight <= 0 || data == null || data.ColCount <= 0 || data.RowCount <= 0)
            {
                return;
            }

            double itemWidth = actualWidth / data.ColCount;
            // The bitmap size is rounded up to whole pixels. The height is reduced by one before
            // rounding, and the width gets one extra pixel when the bitmap is created.
            int rectWidth = (int)Math.Ceiling(actualWidth);
            int rectHeight = (int)Math.Ceiling(actualHeight - 1);

            if (itemWidth <= 0 || rectWidth <= 0 || rectHeight <= 0)
            {
                return;
            }

            bool showNumber = ShowClusterNumber;

            WriteableBitmap colXY = BitmapFactory.New(rectWidth + 1, rectHeight);
            using (colXY.LockBitmapContext())
            {
                // The largest merge distance sets the vertical scale, so the tallest link reaches
                // near the top. If that distance is 0, dY falls back to 1 to avoid dividing by
                // zero.
                double maxDist = double.MinValue;
                int colCount = data.ColLinkageInfos.Length;
                for (int i = 0; i < colCount; i++)
                {
                    maxDist = Math.Max(maxDist, data.ColLinkageInfos[i].X);
                }

                // dX and xAxisOffset map a node's Y, used as a fraction of the leaf span, to a
                // pixel column. With width 400 and 4 columns, itemWidth is 100, dX is 299 and the
                // offset is 50, so Y 0 lands at 50 (first column centre) and Y 1 lands at 349,
                // near the last column centre.
                double dX = itemWidth * data.ColCount - 1 - itemWidth;
                double dY = maxDist == 0 ? 1 : (rectHeight - 5) / maxDist;
                double xAxisOffset = itemWidth / 2;

                List<Tuple<ClusterLinkage, Point>> labelPoints = new List<Tuple<ClusterLinkage, Point>>();
                List<Point[]> points = new List<Point[]>();
                int chartLineColor = Colors.Black.ConvertColor();
                for (int i = 0; i < colCount; i++)
                {
                    ClusterLinkage clusterLinkage = data.ColLinkageInfos[i];

                    int x = (int)Math.Round(dX * clusterLinkage.Node1.Y + xAxisOffset);
                    // Height maps to a pixel row measured up from the bottom. With rectHeight 105
                    // and maxDist 2, dY is 50, so X 1 gives 5 + 105 - 50 = 60 and the largest X
                    // gives 10. X 0 would give 110 and is clamped to the last row, 104.
                    int y = (int)Math.Min(Math.Round(5 + rectHeight - dY * clusterLinkage.Node1.X), rectHeight - 1);
                    Point pt1 = new Point(x, y);

                    // pt2 and pt4 sit at this linkage's own merge height above each child. Each
                    // bracket is therefore two verticals from the children up to the merge and one
                    // horizontal joining them.
                    Point pt2 = new Point(x, (int)Math.Min(Math.Round(5 + rectHeight - dY * clusterLinkage.X), rectHeight - 1));

                    x = (int)Math.Round(dX * clusterLinkage.Node2.Y + xAxisOffset);
                    y = (int)Math.Min(Math.Round(5 + rectHeight - dY * clusterLinkage.Node2.X), rectHeight - 1);
                    Point pt3 = new Point(x, y);

                    Point pt4 = new Point(x, pt2.Y);
                    points.Add(new Point[] { pt1, pt2, pt3, pt4 });
                    // The label point lies on the horizontal bar, at the linkage's own Y position.
                    labelPoints.Add(new Tuple<ClusterLinkage, Point>(clusterLinkage, new Point((int)Math.Round(dX * clusterLinkage.Y + xAxisOffset), pt2.Y)));
                }

                _clusterLocations = new Tuple<ClusterLinkage, Rect>[labelPoints.Count];
                int labelColor = Colors.Goldenrod.ConvertColor();
                for (int i = 0; i < labelPoints.Count; i++)
                {
                    Tuple<ClusterLinkage, Point> labelPoint = labelPoints[i];
                    Point node2 = labelPoint.Item2;
                    if (showNumber)
                    {
                        colXY.FillEllipseCentered(node2.X, node2.Y, 2, 2, labelColor);
                    }

                    // Each hit area is a 4 by 4 square centred on the label point, recorded
                    // whether or not the dot is shown. Because the bitmap is drawn at the origin,
                    // its pixels equal the control coordinates that Find receives.
                    Rect rect = new Rect(node2.X - 2, node2.Y - 2, 4, 4);
                    _clusterLocations[i] = new Tuple<ClusterLinkage, Rect>(labelPoint.Item1, rect);
                }

                // Lines are drawn after the dots, so the horizontal bar paints over the dot it
                // passes through.
                foreach (Point[] pts in points)
                {
                    colXY.DrawLine(pts[0].X, pts[0].Y, pts[1].X, pts[1].Y, chartLineColor);
                    colXY.DrawLine(pts[2].X, pts[2].Y, pts[3].X, pts[3].Y, chartLineColor);
                    colXY.DrawLine(pts[1].X, pts[1].Y, pts[3].X, pts[3].Y, chartLineColor);
                }
            }

            colXY.Freeze();
            drawingContext.DrawImage(colXY, new Rect(0, 0, colXY.Width, colXY.Height));
        }


        /// <summary>
        /// Handler for cluster button left click event.
        /// </summary>
        /// <param name="e">Event information.</param>
        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            // The left click is always marked handled, even when it misses every cluster.
            e.Handled = true;
            if (_clusterLocations != null)
            {
                System.Windows.Point pt = e.GetPosition(this);
                ClusteringPlotVM vm = DataContext as ClusteringPlotVM;
                if (vm != null)
                {
                    ClusterLinkage link = Find(pt);
                    if (link != null)
                    {
                        vm.OnColsClusterClicked(link);
                    }
                }
            }

            base.OnMouseLeftButtonUp(e);
        }


        /// <summary>
        /// Handler for cluster button right click event.
        /// </summary>
        /// <param name="e">Event information.</param>
        protected override void OnMouseRightButtonUp(MouseButtonEventArgs e)
        {
            if (_clusterLocations != null)
            {
                System.Windows.Point pt = e.GetPosition(this);
                ClusteringPlotVM vm = DataContext as ClusteringPlotVM;
                if (vm != null)
                {
                    ClusterLinkage link = Find(pt);
                    if (link != null)
                    {
                        ColumnClusterContextMenu menu = new ColumnClusterContextMenu(vm, link);
                        menu.PlacementTarget = this;
                        menu.IsOpen = true;
                    }
                }
            }

            base.OnMouseRightButtonUp(e);
        }


        /// <summary>
        /// Find the linkage that contains the given point.
        /// </summary>
        /// <param name="pt">Point to test.</param>
        public ClusterLinkage Find(System.Windows.Point pt)
        {
            // This is a linear search that returns the first matching square, so where squares
            // overlap the earlier linkage wins. It enumerates _clusterLocations directly, which is
            // why both mouse handlers test the field for null first.
            foreach (Tuple<ClusterLinkage, Rect> tuple in _clusterLocations)
            {
                Rect rect = tuple.Item2;
                // Edges are inclusive, so a point on the border of a square counts as a hit.
                if (pt.X >= rect.Left && pt.X <= rect.Right && pt.Y >= rect.Top && pt.Y <= rect.Bottom)
                {
                    return tuple.Item1;
                }
            }
            return null;
        }

        /// <summary>
        /// Gets or sets a value indicating whether to show cluster number.
        /// </summary>
        public bool ShowClusterNumber
        {
            // Changing the value re-renders the control through AffectsRender. When true, OnRender
            // fills a small dot at each label point.
            get { return (bool)GetValue(ShowClusterNumberProperty); }
            set { SetValue(ShowClusterNumberProperty, value); }
        }
    }
}
