/*
 * Draws selection and highlight outlines over the probe set rectangles laid out by a
 * PsrClusterControl, taking no layout space itself. Each render reads the selected and highlighted
 * items from PC and the rectangles from the PsrClusterControl's Locations, using those coordinates
 * without any transform. Selected probe sets get a deep-sky-blue outline and the highlighted one a
 * blue-violet outline. A highlighted junction also outlines its left and right PSRs and draws the
 * connecting lines. All four dependency properties are registered with AffectsRender, so setting
 * any of them triggers a redraw.
 */
using System;
using System.Windows;
using System.Windows.Media;
using TACViewerLibrary.AltSplice.GenomicView;
using System.Linq;

namespace TACViewerLibrary.AltSplice
{
    public class BlockSelectionControl : FrameworkElement
    {
        #region Public Fields

        public static readonly DependencyProperty PCProperty = DependencyProperty.Register("PC", typeof(PsrClusterVM), typeof(BlockSelectionControl), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender));

        /// <summary>
        /// Neither refresh flag is read in this class; changing either value only forces OnRender
        /// to run again.
        /// </summary>
        public static readonly DependencyProperty RefreshFlagProperty = DependencyProperty.Register("RefreshFlag", typeof(int), typeof(BlockSelectionControl), new FrameworkPropertyMetadata(0, FrameworkPropertyMetadataOptions.AffectsRender));

        public static readonly DependencyProperty RefreshFlag2Property = DependencyProperty.Register("RefreshFlag2", typeof(int), typeof(BlockSelectionControl), new FrameworkPropertyMetadata(0, FrameworkPropertyMetadataOptions.AffectsRender));

        public static readonly DependencyProperty PsrClusterControlProperty = DependencyProperty.Register("PsrClusterControl", typeof(PsrClusterControl), typeof(BlockSelectionControl), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender));

        #endregion Public Fields

        #region Public Constructors

        /// <summary>
        /// The two pens are created once and shared by all instances. Freezing makes them read-only
        /// and usable from any thread.
        /// </summary>
        static BlockSelectionControl()
        {
            _highlightPen = new Pen(Brushes.BlueViolet, 2);
            _highlightPen.Freeze();

            _selectionPen = new Pen(Brushes.DeepSkyBlue, 2);
            _selectionPen.Freeze();
        }

        #endregion Public Constructors

        #region Public Properties

        /// <summary>
        /// Exposes the highlight pen so other drawing code can outline items in the same style.
        /// </summary>
        public static Pen HighlightPen
        {
            get { return BlockSelectionControl._highlightPen; }
        }

        public PsrClusterVM PC
        {
            get { return (PsrClusterVM)GetValue(PCProperty); }
            set { SetValue(PCProperty, value); }
        }

        public int RefreshFlag
        {
            get { return (int)GetValue(RefreshFlagProperty); }
            set { SetValue(RefreshFlagProperty, value); }
        }

        public int RefreshFlag2
        {
            get { return (int)GetValue(RefreshFlag2Property); }
            set { SetValue(RefreshFlag2Property, value); }
        }

        public PsrClusterControl PsrClusterControl
        {
            get { return (PsrClusterControl)GetValue(PsrClusterControlProperty); }
            set { SetValue(PsrClusterControlProperty, value); }
        }

        #endregion Public Properties

        #region Protected Methods

        /// <summary>
        /// Reporting a zero size means the control claims no layout space; its drawing is placed
        /// purely by the rectangle coordinates.
        /// </summary>
        protected override Size MeasureOverride(Size availableSize)
        {
            return new Size(0, 0);
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            return new Size(0, 0);
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            PsrClusterControl psrTrack = PsrClusterControl;

            if (psrTrack != null && PC != null)
            {
                // The Count check only gates the loop; each rectangle is outlined according to its
                // own probe set's IsSelected flag, not by membership in SelectedItems. Item1 is
                // the probe set and Item2 its rectangle.
                if (PC.SelectedItems.Count > 0)
                {
                    foreach (var location in psrTrack.Locations)
                    {
                        if (location.Item1.IsSelected)
                        {
                            drawingContext.DrawRectangle(null, _selectionPen, GetHighlightRect(location.Item2));
                        }
                    }
                }

                ProbesetVM item = PC.HighlightedItem;
                if (item != null)
                {
                    // The junction and both flanking PSRs are located in one pass. Connecting
                    // lines need all three rectangles, while each rectangle that is found is
                    // outlined on its own.
                    if (item is JucVM)
                    {
                        var juc = item as JucVM;
                        Rect? jucLocation, leftLocation, rightLocation;
                        GetJunctionPsrLocations(juc, psrTrack.Locations, out jucLocation, out leftLocation, out rightLocation);
                        if (leftLocation != null && rightLocation != null && jucLocation != null)
                        {
                            //Draw Junction line to indicate the Junction Location
                            DrawJunctionLines(drawingContext, psrTrack, juc, jucLocation.Value, leftLocation.Value, rightLocation.Value);
                        }
                        if (leftLocation != null)
                        {
                            //highlight left PSR
                            drawingContext.DrawRectangle(null, _highlightPen, GetHighlightRect(leftLocation.Value));
                        }
                        if (rightLocation != null)
                        {
                            //highlight Right PSR
                            drawingContext.DrawRectangle(null, _highlightPen, GetHighlightRect(rightLocation.Value));
                        }
                        if (jucLocation != null)
                        {
                            //highlight Junction PSR
                            drawingContext.DrawRectangle(null, _highlightPen, GetHighlightRect(jucLocation.Value));
                        }
                    }
                    else
                    {
                        // A non-junction item is matched by reference to the first location
                        // holding the same probe set object.
                        var highlightedPsrLocation = psrTrack.Locations.FirstOrDefault(t => t.Item1 == item);
                        if (highlightedPsrLocation != null)
                        {
                            drawingContext.DrawRectangle(null, _highlightPen, GetHighlightRect(highlightedPsrLocation.Item2));
                        }
                    }
                }
            }
        }


        /// <summary>
        /// When the two PSRs are adjacent (their indexes differ by 1), draws a horizontal line at
        /// the left rectangle's vertical middle from its right edge to the right rectangle's left
        /// edge. A vertical line then runs at the junction's horizontal centre from that height to
        /// the junction's top. For a left rectangle (10,20,30,10), y = 25 and the line starts at x
        /// = 40. Non-adjacent junctions reuse the precomputed edges in psrTrack.JunctionLines, and
        /// nothing is drawn when that list holds no entry for this junction. All coordinates are
        /// rounded to whole pixels.
        /// </summary>
        private void DrawJunctionLines(DrawingContext drawingContext, PsrClusterControl psrTrack, JucVM jvm, Rect juc, Rect left, Rect right)
        {
            if (jvm.RightPsr.Index - jvm.LeftPsr.Index == 1)
            {
                double y = Math.Round(left.Top + left.Height / 2);
                drawingContext.DrawLine(_highlightPen, new Point(Math.Round(left.Right), y), new Point(Math.Round(right.Left), y));

                double x = Math.Round(juc.Left + juc.Width / 2);
                drawingContext.DrawLine(_highlightPen, new Point(x, y), new Point(x, Math.Round(juc.Top)));
            }
            else
            {
                var line = psrTrack.JunctionLines.FirstOrDefault(t => t.Item1 == jvm);
                if (line == null) return;
                foreach (var edge in line.Item2)
                {
                    drawingContext.DrawLine(_highlightPen, new Point(Math.Round(edge.P1.X), Math.Round(edge.P1.Y)), new Point(Math.Round(edge.P2.X), Math.Round(edge.P2.Y)));
                }
            }
        }

        /// <summary>
        /// Scans the locations once and stops early once all three rectangles are found. Any
        /// rectangle that is not found stays null. The junction test is not chained with else, so
        /// one location can also be checked against the left PSR.
        /// </summary>
        private void GetJunctionPsrLocations(JucVM juc, System.Collections.Generic.IEnumerable<Tuple<ProbesetVM, Rect>> locations, out Rect? jucLocation, out Rect? leftLocation, out Rect? rightLocation)
        {
            jucLocation = null;
            leftLocation = null;
            rightLocation = null;
            foreach (var location in locations)
            {
                if (location.Item1 == juc)
                {
                    jucLocation = location.Item2;
                    if (leftLocation != null && rightLocation != null) break;
                }
                if (location.Item1 == juc.LeftPsr)
                {
                    leftLocation = location.Item2;
                    if (rightLocation != null && jucLocation != null) break;
                }
                else if (location.Item1 == juc.RightPsr)
                {
                    rightLocation = location.Item2;
                    if (leftLocation != null && jucLocation != null) break;
                }
            }
        }

        /// <summary>
        /// Grows the rectangle by 3 on each side, floors the left and top to whole pixels, then
        /// shifts them by 1 and shrinks the size by 1. For (10.4, 20, 30, 10) this gives X =
        /// floor(7.4) + 1 = 8, Y = 18, width 35 and height 15.
        /// </summary>
        public static Rect GetHighlightRect(Rect location)
        {
            return new Rect(
                Math.Floor(location.X - 3) + 1,
                Math.Floor(location.Y - 3) + 1,
                location.Width + 6 - 1,
                location.Height + 6 - 1);
        }

        #endregion Protected Methods

        #region Private Fields

        private static readonly Pen _highlightPen;

        private static readonly Pen _selectionPen;

        #endregion Private Fields
    }
}
