/*
 * Draws the row dendrogram sideways, with leaves at the right edge and the largest merge near the
 * left, into a bitmap covering only the rows from verticalStart to verticalEnd. Draw keeps just
 * the linkages whose brackets reach the viewport and stores a hit square for each in
 * _clusterLocations, in control coordinates. The bitmap is then placed at verticalStart. A left
 * click that Find maps to a cluster selects it through the view model. A right click opens a
 * GeneClusterContextMenu, whose items call OnRowsClusterClicked or SwapRowCluster for that
 * linkage.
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
    /// A control that draws a dendrogram for the rows clusters.
    /// </summary>
    public class GeneDendrogramControl : GeneClusteringControl
    {
        /// <summary>
        /// ShowClusterNumber dependency property.
        /// </summary>
        public static readonly DependencyProperty ShowClusterNumberProperty = DependencyProperty.Register(nameof(ShowClusterNumber), typeof(bool), typeof(GeneClusteringControl), new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.AffectsRender));


        /// <summary>
        /// Get cluster locations.
        /// </summary>
        private Tuple<ClusterLinkage, Rect>[] _clusterLocations = null;


        /// <summary>
        /// Draw the dendrogram at the given viewport.
        /// </summary>
        /// <param name="drawingContext">Drawing context.</param>
        /// <param name="data">View data.</param>
        /// <param name="actualWidth">Actual width.</param>
        /// <param name="verticalOffset">Scrolled down height.</param>
        /// <param name="itemHeight">Height of each gene.</param>
        /// <param name="itemWidth">Width of each sample.</param>
        /// <param name="rectWidth">Ceiling of actual width.</param>
        /// <param name="rectHeight">Ceiling of actual height.</param>
        /// <param name="verticalStart">First pixel row to draw.</param>
        /// <param name="verticalEnd">Last pixel row to draw.</param>
        protected override void Draw(DrawingContext drawingContext, HierarchicalClusteringData data, double actualWidth, double verticalOffset, double itemHeight, double itemWidth, int rectWidth, int rectHeight, int verticalStart, int verticalEnd)
        {
            // The horizontal pixel range is the width minus one pixel, rounded up; a control one
            // pixel wide or less draws nothing.
            double dResX = Math.Ceiling(actualWidth - 1);
            if (dResX <= 0)
            {
                return;
            }
            bool showNumber = ShowClusterNumber;
            // The bitmap is only as tall as the visible band, so every y below is shifted by
            // -verticalStart into bitmap rows.
            WriteableBitmap geneXY = BitmapFactory.New((int)dResX + 1, verticalEnd - verticalStart + 1);
            using (geneXY.LockBitmapContext())
            {
                // Compute scaling factor for vertical ("max x") distance.
                double maxDist = double.MinValue;
                int rowCount = data.RowLinkageInfos.Length;
                for (int i = 0; i < rowCount; i++)
                {
                    maxDist = Math.Max(maxDist, data.RowLinkageInfos[i].X);
                }

                // Distance grows to the left. dX scales the largest merge X to dResX - 5 pixels,
                // and x = 5 + dResX - dX * X is clamped to dResX, so X 0 sits on the right edge
                // and the largest X at 10. With dResX 105 and maxDist 2, X 1 gives 5 + 105 - 50 =
                // 60.
                double dX = maxDist == 0 ? 1 : (dResX - 5) / maxDist;
                // dY and yAxisOffset map a node's Y fraction to a row centre. With 100 rows of
                // height 10, dY is 989, so Y 0 gives 5 and Y 1 gives 994, inside the last row.
                double dY = itemHeight * data.RowCount - 1 - itemHeight;
                double yAxisOffset = itemHeight / 2;

                List<Tuple<ClusterLinkage, Point>> labelPoints = new List<Tuple<ClusterLinkage, Point>>();
                List<Point[]> points = new List<Point[]>();
                int chartLineColor = Colors.Black.ConvertColor();
                // ViewportHeight is compared with bitmap-relative rows, so the visible band runs
                // from verticalStart down by that height.
                double bottom = ViewportHeight;
                for (int i = 0; i < rowCount; i++)
                {
                    ClusterLinkage clusterLinkage = data.RowLinkageInfos[i];

                    int x = (int)Math.Min(Math.Round(5 + dResX - dX * clusterLinkage.Node1.X), dResX);
                    int y = (int)Math.Round(dY * clusterLinkage.Node1.Y + yAxisOffset) - verticalStart;
                    Point pt1 = new Point(x, y);

                    Point pt2 = new Point((int)Math.Min(Math.Round(5 + dResX - dX * clusterLinkage.X), dResX), y);

                    x = (int)Math.Min(Math.Round(5 + dResX - dX * clusterLinkage.Node2.X), dResX);
                    y = (int)Math.Round(dY * clusterLinkage.Node2.Y + yAxisOffset) - verticalStart;
                    Point pt3 = new Point(x, y);
                    // pt2 and pt4 share the merge's x. Each bracket is therefore two horizontals
                    // from the children to the merge and one vertical joining them.
                    Point pt4 = new Point(pt2.X, y);

                    // A bracket is kept when either child row falls in the visible band, or when
                    // the first child lies above it and the second below. Otherwise the bracket is
                    // skipped and gets no hit square.
                    if ((pt1.Y >= 0 && pt1.Y <= bottom) || (pt3.Y >= 0 && pt3.Y <= bottom) || (pt1.Y <= 0 && pt3.Y >= bottom))
                    {
                        // Add outgoing lines.
                        points.Add(new Point[] { pt1, pt2, pt3, pt4 });

                        // Label center.
                        labelPoints.Add(new Tuple<ClusterLinkage, Point>(clusterLinkage, new Point(pt2.X, (int)Math.Round(dY * clusterLinkage.Y + yAxisOffset) - verticalStart)));
                    }
                }

                // The array is rebuilt on each draw, so after scrolling Find only knows the
                // brackets kept for the current band.
                _clusterLocations = new Tuple<ClusterLinkage, Rect>[labelPoints.Count];
                int labelColor = Colors.Goldenrod.ConvertColor();
                for (int i = 0; i < labelPoints.Count; i++)
                {
                    Tuple<ClusterLinkage, Point> labelPoint = labelPoints[i];
                    Point node2 = labelPoint.Item2;
                    if (showNumber)
                    {
                        geneXY.FillEllipseCentered(node2.X, node2.Y, 2, 2, labelColor);
                    }

                    // Record the area around the label center.
                    Rect rect = new Rect(node2.X - 2, node2.Y - 2 + verticalStart, 4, 4);
                    // The square adds verticalStart back, turning a bitmap row into a control
                    // coordinate because the image is drawn at y = verticalStart; mouse positions
                    // reach Find in that same space.
                    _clusterLocations[i] = new Tuple<ClusterLinkage, Rect>(labelPoint.Item1, rect);
                }

                // Lines are drawn after the dots, so the vertical bar paints over the dot it
                // passes through.
                foreach (Point[] pts in points)
                {
                    geneXY.DrawLine(pts[0].X, pts[0].Y, pts[1].X, pts[1].Y, chartLineColor);
                    geneXY.DrawLine(pts[2].X, pts[2].Y, pts[3].X, pts[3].Y, chartLineColor);
                    geneXY.DrawLine(pts[1].X, pts[1].Y, pts[3].X, pts[3].Y, chartLineColor);
                }
            }

            geneXY.Freeze();
            // Placing the image at verticalStart aligns its first row with the first pixel row of
            // the visible band.
            drawingContext.DrawImage(geneXY, new Rect(0, verticalStart, geneXY.Width, geneXY.Height));
        }


        /// <summary>
        /// Handler for cluster button left click event.
        /// </summary>
        /// <param name="e">Event information.</param>
        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            // The left click is marked handled before the hit test, whether or not a cluster is
            // found.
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
                        vm.OnRowsClusterClicked(link);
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
            // As with the left click, the event is handled even when no menu opens.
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
                        // A new menu is created for each hit and placed relative to this control.
                        GeneClusterContextMenu menu = new GeneClusterContextMenu(vm, link);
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
            // Returns the first square containing the point, with inclusive edges. It enumerates
            // _clusterLocations without a null check, so the handlers test the field first.
            foreach (Tuple<ClusterLinkage, Rect> tuple in _clusterLocations)
            {
                Rect rect = tuple.Item2;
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
            // Toggling the value redraws the control through AffectsRender. When true, a dot is
            // filled at the label point of each kept linkage.
            get { return (bool)GetValue(ShowClusterNumberProperty); }
            set { SetValue(ShowClusterNumberProperty, value); }
        }

    }
}
