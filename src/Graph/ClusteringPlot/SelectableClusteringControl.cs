/*
 * Turns mouse input on a clustering heat map into either row clicks or a vertical zoom band. A
 * press stores the start point. Once the pointer moves past the system drag distance with the left
 * button down, the control captures the mouse and shows a ZoomRectAdorner that follows it. On
 * release, a band at least 10 high and 5 wide raises ZoomRectCompleted; otherwise the release
 * counts as a click, and OnNormalMouseUp maps its Y position to a row. Moves outside a drag go to
 * OnNormalMouseMove for subclasses.
 */
using TACResources.Common;
using System;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Input;

namespace TACViewerLibrary.Graph.ClusteringPlot
{
    /*
        Clustering Plot (base class)
        Selectable version of the Heatmap
    */

    public abstract class SelectableClusteringControl : GeneClusteringControl
    {
        /// <summary>
        /// Bubbling routed event raised at the end of a large enough drag; the band's rectangle is
        /// passed as the event arguments' source.
        /// </summary>
        public static readonly RoutedEvent ZoomRectCompletedEvent = EventManager.RegisterRoutedEvent("ZoomRectCompleted", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(SelectableClusteringControl));
        public event RoutedEventHandler ZoomRectCompleted
        {
            add { this.AddHandler(ZoomRectCompletedEvent, value); }
            remove { this.RemoveHandler(ZoomRectCompletedEvent, value); }
        }

        /// <summary>
        /// (-1, -1) means no press is recorded. OnMouseMove starts a drag only when the start point
        /// differs from it, and every release resets it.
        /// </summary>
        Point _dragStart =  new Point(-1, -1);
        bool _isDragging = false;
        ZoomRectAdorner _adorner;


        protected SelectableClusteringControl(){}


        /// <summary>
        /// Hook for subclasses, called once per drag right after mouse capture succeeds and the
        /// adorner is shown.
        /// </summary>
        virtual protected void OnDragStart() { }

        //---------------------
        // MOUSE MOVE
        //---------------------

        protected override void OnMouseMove(MouseEventArgs e)
        {
            // Marked handled so that ancestors' ordinary mouse-move handlers don't also react; the
            // base handler still runs at the end.
            e.Handled = true;

            // Mouse down and dragging
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                Point mousePos = e.GetPosition(this);

                if (!_isDragging)
                {
                    // A drag starts only after a recorded press and a move of at least the system
                    // drag distance on either axis, so small jitter during a click stays a click.
                    if (_dragStart.X != -1 && _dragStart.Y != -1 && (Math.Abs(mousePos.X - _dragStart.X) >= SystemParameters.MinimumHorizontalDragDistance || Math.Abs(mousePos.Y - _dragStart.Y) >= SystemParameters.MinimumVerticalDragDistance))
                    {
                        // Capture keeps move and release events coming even when the pointer
                        // leaves the control. If capture fails, no drag starts and the next move
                        // tries again.
                        if (this.CaptureMouse())
                        {
                            _isDragging = true;
                            Adorner = new ZoomRectAdorner(this);
                            Adorner.SetPoints(_dragStart, mousePos);

                            OnDragStart();
                        }
                    }
                }
                else
                {
                    if (Adorner != null)
                    {
                        Adorner.SetPoints(_dragStart, mousePos);
                    }
                }
            }
            // Mouse up
            else if (_isDragging){
                // The left button is up but a drag was in progress, so the drag state is cleared
                // here without raising the zoom event.
                _isDragging = false;
                _dragStart = new Point(-1, -1);
                Adorner = null;
                this.ReleaseMouseCapture();
            }
            // Mouse move (Tooltip)
            else {
                var actualWidth = this.ActualWidth;
                var data = Data;
                var percentageToShow = PercentageToShow;
                var viewportHeight = this.ViewportHeight;

                // Row height comes from the visible share of rows. For example, 200 rows at 0.5
                // give 100 items, a 400-high viewport makes each row 4 high, and a pointer at Y 37
                // is row 9.
                if (actualWidth >= 0 && data != null && percentageToShow >= 0 && viewportHeight >= 0 && data.RowCount >= 0 && data.ColCount >= 0)
                {
                    // How many elements are shown?
                    double itemsToShow = data.RowCount * percentageToShow;

                    // From those elements, the height of each is:
                    double itemHeight = viewportHeight / itemsToShow;

                    if (itemHeight >= 0 && itemsToShow >= 0)
                    {
                        // Which element did we tap on?
                        Point pt = e.GetPosition(this);
                        int itemIndex = (int)(pt.Y / itemHeight);

                        if (itemIndex >= 0 && itemIndex < data.RowCount)
                        {
                            this.OnNormalMouseMove(
                                pt,
                                itemIndex,
                                data,
                                actualWidth,
                                percentageToShow,
                                viewportHeight,
                                itemsToShow,
                                itemHeight);
                        }
                    }
                }
            }

            // Continue
            base.OnMouseMove(e);
        }

        /// <summary>
        /// Empty hook for subclasses; it receives the hovered row index and the layout values
        /// already computed.
        /// </summary>
        virtual protected void OnNormalMouseMove(Point pt, int itemIndex, HierarchicalClusteringData data, double actualWidth, double percentageToShow, double viewportHeight, double itemsToShow, double itemHeight)
        { 
        }

        //---------------------
        // MOUSE DOWN
        //---------------------

        protected override void OnMouseDown(MouseButtonEventArgs e)
        {
            e.Handled = true;

            // A press of any button records the start point used for the drag threshold.
            _dragStart = e.GetPosition(this);

            base.OnMouseDown(e);
        }


        //---------------------
        // MOUSE UP
        //---------------------

        protected override void OnMouseUp(MouseButtonEventArgs e)
        {
            e.Handled = true;
            
            // Was dragging
            if (_isDragging)
            {
                // Zoom
                Rect rect = Adorner.GetRect();

                // Smaller bands count as a click. A drag from Y 20 to 27 gives height 7, so the
                // release goes to OnNormalMouseUp instead of zooming.
                if (rect.Height >= 10 && rect.Width >= 5)
                {
                    this.RaiseEvent(new RoutedEventArgs(ZoomRectCompletedEvent, rect));
                }
                // Just a click
                else {
                    this.OnNormalMouseUp(e.GetPosition(this));
                }

                // Mouse Up
                _isDragging = false;
                // Clearing the adorner removes it from the layer, and releasing capture returns
                // mouse events to normal routing.
                _dragStart = new Point(-1, -1);
                Adorner = null;
                this.ReleaseMouseCapture();
            }
            // Was a Click
            else
            {
                _dragStart = new Point(-1, -1);
                this.OnNormalMouseUp(e.GetPosition(this));
            }

            base.OnMouseUp(e);
        }

        /// <summary>
        /// Maps a click's Y position to a row index with the same row-height rule used for
        /// hovering, and reports it to a ClusteringPlotVM DataContext with -1 as the second
        /// argument. It returns early when the control has no size, no data is loaded, or the
        /// computed height is not positive.
        /// </summary>
        virtual protected void OnNormalMouseUp(Point pt)
        {
            var actualWidth = this.ActualWidth;
            var actualHeight = this.ActualHeight;

            if (actualWidth <= 0 || actualHeight <= 0) { return; }

            var data = Data;
            var percentageToShow = PercentageToShow;
            var viewportHeight = this.ViewportHeight;
            var verticalOffset = this.VerticalOffset;

            // Data must be loaded
            if (data == null || percentageToShow <= 0 || viewportHeight <= 0 || data.RowCount <= 0 || data.ColCount <= 0) { return; }

            // How many elements are shown?
            double itemsToShow = data.RowCount * percentageToShow;

            // From those elements, the height of each is:
            double itemHeight = viewportHeight / itemsToShow;

            if (itemHeight <= 0 || itemsToShow <= 0) { return; }

            // Which element did we tap on?
            ClusteringPlotVM dataVM = this.DataContext as ClusteringPlotVM;
            // Without a ClusteringPlotVM DataContext the click is ignored.
            if (dataVM != null)
            {
                int itemIndex = (int)(pt.Y / itemHeight);
                dataVM.OnItemClicked(itemIndex, -1);
            }
        }


        //---------------------
        // ADORNER
        //---------------------

        ZoomRectAdorner Adorner
        {
            get { return _adorner; }
            // Setting the adorner swaps it in the adorner layer: the old one is removed before the
            // new one is added, and null just removes it. When no adorner layer is found, only the
            // field changes.
            set {
                if (_adorner != null)
                {
                    var layer = AdornerLayer.GetAdornerLayer(this);
                    if (layer != null)
                    {
                        layer.Remove(_adorner);
                    }
                }

                _adorner = value;

                if (_adorner != null)
                {
                    var layer = AdornerLayer.GetAdornerLayer(this);
                    if (layer != null)
                    {
                        layer.Add(_adorner);
                    }
                }
            }
        }
    }
}
