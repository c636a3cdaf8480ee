/*
 * Draws a set of data lines as a 3D graph in a Helix viewport. Each line becomes a row of spheres
 * joined by tubes, rows are stacked along Y and values are mapped to Z, with a gray box-edge grid
 * and value labels around them. Changes to the bound properties go through a 100 ms dispatcher
 * timer, so several changes produce one rebuild; a change of the selection flag only recolors the
 * existing spheres. Update reads the lines and range from the Splicing3DLineGraphTabVM data
 * context, drops the old spheres and their handlers, and replaces the viewport's items. Each
 * sphere carries its data point in an attached property, which the mouse handlers read to show a
 * tooltip or to report a click to the view model.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using System.Windows.Threading;
using HelixToolkit.Wpf;
using TACResources;
using TACResources.Graph;
using TACViewerLibrary.Graph;
using Cursors = System.Windows.Input.Cursors;
using Point = System.Windows.Point;

namespace TACViewerLibrary.AltSplice.Splicing3DLineGraph
{
    public partial class Splicing3DLineGraphView : UserControl
    {
        /// <summary>
        /// Only triggers a deferred rebuild; Update reads the lines from the view model, not from
        /// this property's value.
        /// </summary>
        public static readonly DependencyProperty LinesProperty = DependencyProperty.Register("Lines",
            typeof(List<LineData>), typeof(Splicing3DLineGraphView), 
            new FrameworkPropertyMetadata(null, OnLinesPropertyChanged));

        public List<LineData> Lines
        {
            get => GetValue(LinesProperty) as List<LineData>;
            set => SetValue(LinesProperty, value);
        }

        private static void OnLinesPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var v = d as Splicing3DLineGraphView;
            v?.RequestUpdate();
        }

        public static readonly DependencyProperty RangeProperty = DependencyProperty.Register("Range",
            typeof(GraphRange), typeof(Splicing3DLineGraphView), 
            new FrameworkPropertyMetadata(GraphRange.Default, OnRangePropertyChanged));

        public GraphRange Range
        {
            get => (GraphRange)GetValue(RangeProperty);
            set => SetValue(RangeProperty, value);
        }

        private static void OnRangePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var v = d as Splicing3DLineGraphView;
            v?.RequestUpdate();
        }

        /// <summary>
        /// Any change of the bound value recolors the spheres already built without rebuilding
        /// them, so the number itself is never read.
        /// </summary>
        public static readonly DependencyProperty SyncSelectionFlagProperty = DependencyProperty.Register("SyncSelectionFlag",
            typeof(int), typeof(Splicing3DLineGraphView),
            new FrameworkPropertyMetadata(-1, OnSyncSelectionFlagChanged));

        public int SyncSelectionFlag
        {
            get => (int)GetValue(SyncSelectionFlagProperty);
            set => SetValue(SyncSelectionFlagProperty, value);
        }

        public static readonly DependencyProperty ShowToolTipProperty = DependencyProperty.Register("ShowToolTip",
            typeof(bool), typeof(Splicing3DLineGraphView),
            new FrameworkPropertyMetadata(true));

        private static void OnSyncSelectionFlagChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var v = d as Splicing3DLineGraphView;
            v?.SyncSelection();
        }

        public bool ShowToolTip
        {
            get => (bool)GetValue(ShowToolTipProperty);
            set => SetValue(ShowToolTipProperty, value);
        }

        /// <summary>
        /// Attached to each sphere so that the mouse handlers can get back the data point under the
        /// cursor.
        /// </summary>
        public static readonly DependencyProperty DataPointProperty = DependencyProperty.RegisterAttached("DataPoint",
            typeof(LineDataPoint), typeof(Splicing3DLineGraphView), new FrameworkPropertyMetadata(null));

        /// <summary>
        /// Each data point takes one X unit, and each line takes YSIZE + YSPACING = 1 Y unit. The
        /// full value range spans YSIZE * 10 = 5 Z units.
        /// </summary>
        private const double XSIZE = 1;
        private const double XSPACING = 0;
        private const double YSIZE = .5;
        private const double YSPACING = .5;
        private readonly Brush _selectionBrush = Brushes.Magenta;
        private readonly DispatcherTimer _timer;
        private bool _needUpdate;
        private double _contextMenuOpeningThreshold = 10;
        private readonly TupleGraphToolTip _toolTip;
        /// <summary>
        /// Pairs each data point with its sphere; Update uses it to unhook handlers and
        /// SyncSelection uses it to recolor.
        /// </summary>
        private readonly List<Tuple<LineDataPoint, ModelUIElement3D>> _dataPoints = new List<Tuple<LineDataPoint, ModelUIElement3D>>();
        private Point? _mouseDownPosition;

        public Splicing3DLineGraphView()
        {
            InitializeComponent();

            // Left drag rotates and right drag pans; the right-button handlers below use the pan
            // to decide whether the context menu may open.
            Viewport3D.RotateGesture = new MouseGesture(MouseAction.LeftClick);
            Viewport3D.PanGesture = new MouseGesture(MouseAction.RightClick);
            Viewport3D.RotateCursor = Cursors.Arrow;

            // Bindings without a source resolve against the DataContext, so these properties
            // follow the view model's Lines, RangeY, RefreshFlag and ShowToolTip.
            SetBinding(LinesProperty, new System.Windows.Data.Binding("Lines"));
            SetBinding(RangeProperty, new System.Windows.Data.Binding("RangeY"));
            SetBinding(SyncSelectionFlagProperty, new System.Windows.Data.Binding("RefreshFlag"));
            SetBinding(ShowToolTipProperty, new System.Windows.Data.Binding("ShowToolTip"));

            // Placement is relative to this control, so the offsets set in the mouse-move handler
            // are positions inside the control.
            _toolTip = new TupleGraphToolTip();
            _toolTip.Placement = PlacementMode.Relative;
            _toolTip.PlacementTarget = this;
            _toolTip.SetBackground(ResourceUtils.GetAlphaColor(Colors.WhiteSmoke, 0.95).ToBrush());
            ToolTip = _toolTip;

            // The timer is created stopped and is started only by RequestUpdate.
            _timer = new DispatcherTimer(TimeSpan.FromMilliseconds(100), DispatcherPriority.Render, OnDispatchTimerTick, Dispatcher);
        }

        /// <summary>
        /// Stopping the timer first makes it a one-shot, so a burst of property changes before the
        /// tick ends in a single Update.
        /// </summary>
        private void OnDispatchTimerTick(object sender, EventArgs e)
        {
            _timer.Stop();
            if (_needUpdate)
            {
                _needUpdate = false;
                Update();
            }
        }

        private void Print_Click(object sender, RoutedEventArgs e)
        {
            TACResources.Print.PrintHelper.Print(VisualControl, "TAC");
        }

        private void Save_Click(object sender, RoutedEventArgs e)
        {
            // The menu item's Tag string is passed through as the save helper's second argument.
            if (!(sender is MenuItem menu)) return;
            TACResources.Print.SaveImageHelper.SaveImage(VisualControl, menu.Tag as string);
        }

        /// <summary>
        /// Rebuilds the whole scene from the view model. It does nothing until both the viewport
        /// and a Splicing3DLineGraphTabVM data context exist.
        /// </summary>
        private void Update()
        {
            var vm = DataContext as Splicing3DLineGraphTabVM;

            if (Viewport3D == null || vm == null)
                return;

            // The old count is kept so the camera is refitted only when the number of spheres
            // changes, not on every rebuild.
            var dataPointsCount = _dataPoints.Count;
            if (_dataPoints.Count > 0)
            {
                foreach (var dp in _dataPoints)
                {
                    dp.Item2.MouseLeave -= SphereModelUIElement3D_MouseLeave;
                    dp.Item2.MouseMove -= SphereModelUIElement3D_MouseMove;
                    dp.Item2.PreviewMouseLeftButtonDown -= DataPoint_MouseLeftButtonDown;
                }
                _dataPoints.Clear();
            }

            var visualItems = new List<Visual3D>();
            visualItems.Add(new DefaultLights());
            // The first line's point count sets the layout for all lines, so with no lines or an
            // empty first line only the lights are shown.
            if (vm.Lines != null && vm.Lines.Count > 0 && vm.Lines[0].DataPoints.Length > 0)
            {
                if (vm.RangeY.Max != vm.RangeY.Min)
                {
                    var range = vm.RangeY;
                    // A zero span would divide by zero, so in that case nothing is drawn. For
                    // example, a range from 0 to 10 gives scale 0.5, and the 10-unit span becomes
                    // 5 Z units.
                    var scale = YSIZE * 10 / Math.Abs(range.Max - range.Min);
                    AddGraphLines(visualItems, vm.Lines, range, scale);
                    AddGridLines(visualItems, vm.Lines, range, scale);
                }
            }

            // Assigning a new list replaces every visual, including the lights.
            Viewport3D.ItemsSource = visualItems;

            // Keeps the user's camera when data is refreshed with the same number of points, and
            // skips zooming when the scene has become empty.
            if (_dataPoints.Count != dataPointsCount && _dataPoints.Count != 0)
            {
                ZoomFit();
            }
        }

        /// <summary>
        /// Builds one gray mesh of thin boxes, 0.015 units thick, and adds unmeshed billboard
        /// labels that show seven evenly spaced values across the range.
        /// </summary>
        private void AddGridLines(List<Visual3D> visualItems, List<LineData> lines, GraphRange range, double scale)
        {
            var numLines = lines.Count;
            var numDataPoints = lines[0].DataPoints.Length;

            var xy = 1;
            int yz = 1;
            
            // This is the span in data units; multiplied by scale it gives the grid's Z extent,
            // centered on zero to match GetGraphPoint.
            var scaled = (range.Max - range.Min);

            var mb = new MeshBuilder(false, false);

            // This is one fifth of the line spacing, 0.2, used as a margin past the last line.
            var yspacing = (YSIZE + YSPACING) / 5;
            var xspacing = XSIZE + XSPACING;
            var thickness = 0.015;

            //outside bounds
            mb.AddBox(new Rect3D(numDataPoints * XSIZE, 
                0, 
                -(scaled / 2) * scale, 
                thickness, 
                thickness, 
                scaled * scale));
            // The far vertical edge sits at Y = numLines + 0.2 - thickness, so it lines up with
            // the end of the Y-direction boxes below.
            mb.AddBox(new Rect3D(numDataPoints*XSIZE, 
                numLines*(YSIZE + YSPACING) + yspacing - thickness, 
                -(scaled/2) * scale, 
                thickness, 
                thickness, 
                scaled * scale));
            // yz * XSIZE - xspacing is 0, so this edge sits at the X origin, opposite the one at
            // numDataPoints.
            mb.AddBox(new Rect3D(yz * XSIZE - xspacing, 
                0, 
                -(scaled/2) * scale, 
                thickness, 
                thickness, 
                scaled * scale));

            var numY = 7;
            // Seven levels give six intervals. For a range of 0 to 12, delta is 2 and the labels
            // read 0.0, 2.0 … 12.0.
            var delta = scaled/(numY-1);
            var textVisuals = new List<BillboardTextVisual3D>();

            for (int i = 0; i < numY; i++)
            {
                // At level i this equals scale * ((Min + delta * i) - middle), which is the same
                // mapping GetGraphPoint applies to a point with that value.
                var zPos = (-(scaled / 2) + delta * i) * scale;
                // This box runs along X from 0 to numDataPoints (width (numDataPoints - 1) + 1).
                mb.AddBox(new Rect3D(
                    yz * XSIZE - xspacing, 
                    0, 
                    zPos,
                    (numDataPoints - yz) * XSIZE + xspacing,
                    thickness, 
                    thickness));
                // This box runs along Y at the X = numDataPoints wall, from 0 to numLines + 0.2.
                mb.AddBox(new Rect3D(
                    numDataPoints*XSIZE, 
                    0, 
                    zPos,
                    thickness, 
                    numLines*(YSIZE + YSPACING) + yspacing, 
                    thickness));

                var text = new BillboardTextVisual3D();
                text.Text = (range.Min + delta * i).ToString("F1");
                text.Foreground = Brushes.Gray;
                text.FontSize = 11;
                // Labels are added as separate visuals and do not get the grid mesh's translation
                // below.
                text.Position = new Point3D(numDataPoints * XSIZE / 2 + 5 / text.FontSize + .5, numLines * (YSIZE + YSPACING) / 2 + yspacing + .2, zPos);
                textVisuals.Add(text);
            }

            var mesh = mb.ToMesh(true);
            var material = new DiffuseMaterial(Brushes.DarkGray);
            var point3D = new ModelUIElement3D 
            { 
                Model = new GeometryModel3D(mesh, material), 
            };

            var transform3DGroup = new Transform3DGroup();
            // Shifts the mesh to center it on the data. For 5 points the X offset is -(4/2) - 0.5
            // = -2.5, moving the grid from 0..5 to -2.5..2.5; Y is moved down by numLines / 2.
            transform3DGroup.Children.Add(new TranslateTransform3D(-((numDataPoints - xy) * XSIZE / 2) - (numDataPoints % 2 * XSIZE / 2), -numLines * (YSIZE + YSPACING) / 2, 0));
            point3D.Transform = transform3DGroup;

            visualItems.Add(point3D);

            foreach (var text in textVisuals)
            {
                visualItems.Add(text);
            }
        }

        /// <summary>
        /// Maps a value to Z around the range midpoint. With range 0..10 and scale 0.5, the value
        /// 10 gives 2.5 and the value 0 gives -2.5.
        /// </summary>
        private double GetGraphPoint(double z, GraphRange range, double scale)
        {
            var middle = (range.Max + range.Min) / 2;
            return scale * (z - middle);
        }

        /// <summary>
        /// Every line is indexed up to the first line's point count, so each line needs at least
        /// that many points.
        /// </summary>
        private void AddGraphLines(List<Visual3D> visualItems, List<LineData> lines, GraphRange range, double scale)
        {
            var numLines = lines.Count;
            var numDataPoints = lines[0].DataPoints.Length;

            var i = -(numLines / 2) * (YSIZE + YSPACING);
            for (int line=0; line<numLines; line++)
            {
                var l = lines[line];
                var brush = l.Brush;

                // The two half-XSIZE terms cancel, so j starts at -(numDataPoints / 2) with
                // integer division.
                var j = -(numDataPoints / 2) * XSIZE - (XSIZE * 1/2) + (XSIZE * 1/2);
                Point3D prevPoint = new Point3D();
                for (int x = 0; x < numDataPoints; x++)
                {
                    var dataPoint = l.DataPoints[x];

                    var z = GetGraphPoint(dataPoint.Value, range, scale);

                    var mi = new MeshBuilder(false, false);

                    // X is -j, so for 5 points the spheres fall at X = 2, 1, 0, -1, -2.
                    var point = new Point3D(-j, -.25, z);
                    mi.AddSphere(point, 0.15);
                    ModelUIElement3D uiModel = CreateMesh(mi, dataPoint.IsSelected ? _selectionBrush : brush, i);
                    // Selected points get the magenta brush at build time; SyncSelection later
                    // updates them without a rebuild.
                    uiModel.SetValue(DataPointProperty, dataPoint);

                    _dataPoints.Add(new Tuple<LineDataPoint, ModelUIElement3D>(dataPoint, uiModel));

                    uiModel.MouseLeave += SphereModelUIElement3D_MouseLeave;
                    uiModel.MouseMove += SphereModelUIElement3D_MouseMove;
                    uiModel.PreviewMouseLeftButtonDown += DataPoint_MouseLeftButtonDown;
                    visualItems.Add(uiModel);

                    // Each tube joins this point to the previous one, so a line of n points gets n
                    // - 1 tubes. Tubes are not tracked and keep the line brush.
                    if (x != 0)
                    {
                        var m = new MeshBuilder(false, false);

                        m.AddTube(new List<Point3D>{prevPoint, point}, 0.075, 10, false);
                        var m2 = CreateMesh(m, brush, i);
                        visualItems.Add(m2);
                    }
                    j++;
                    prevPoint = point;
                }
                i++;
            }
        }

        /// <summary>
        /// Uses the preview event and reports the attached data point to the view model.
        /// </summary>
        private void DataPoint_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            var vm = DataContext as Splicing3DLineGraphTabVM;
            var uiModel = sender as ModelUIElement3D;
            if (uiModel == null || vm == null)
                return;

            var dataPoint = uiModel.GetValue(DataPointProperty) as LineDataPoint;
            if (dataPoint != null)
            {
                vm.RaiseDataPointClicked(dataPoint);
            }
        }

        /// <summary>
        /// The tooltip follows the cursor, 6 px right and 20 px below it. It is closed and cleared
        /// whenever tooltips are disabled or the sender carries no data point.
        /// </summary>
        private void SphereModelUIElement3D_MouseMove(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (ShowToolTip)
            {
                var vm = DataContext as Splicing3DLineGraphTabVM;
                var uiModel = sender as ModelUIElement3D;
                if (uiModel != null && vm != null)
                {
                    var p = e.GetPosition(this);

                    var val = uiModel.GetValue(DataPointProperty) as LineDataPoint;
                    if (val != null)
                    {
                        _toolTip.SetData( vm.GetToolTipContents(val));
                        _toolTip.HorizontalOffset = p.X + 6;
                        _toolTip.VerticalOffset = p.Y + 20;

                        if (!_toolTip.IsOpen)
                        {
                            _toolTip.IsOpen = true;
                        }
                        return;
                    }
                }
            }

            if (_toolTip.IsOpen)
            {
                _toolTip.IsOpen = false;
                _toolTip.SetData(null);
            }
        }

        /// <summary>
        /// Clearing the data also makes OnToolTipOpening suppress WPF's own hover opening of the
        /// control tooltip.
        /// </summary>
        private void SphereModelUIElement3D_MouseLeave(object sender, MouseEventArgs e)
        {
            _toolTip.SetData(null);
            if (_toolTip.IsOpen)
            {
                _toolTip.IsOpen = false;
            }
        }

        #region "Helpers"

        /// <summary>
        /// All parts of one line share the same Y offset, applied as a transform rather than baked
        /// into the mesh.
        /// </summary>
        private ModelUIElement3D CreateMesh(MeshBuilder meshBuilder, Brush brush, double yoffset)
        {
            var mesh = meshBuilder.ToMesh(true);
            var material = new DiffuseMaterial(brush);
            var uiModel = new ModelUIElement3D 
            { 
                Model = new GeometryModel3D(mesh, material), 
            };

            var transform3DGroup = new Transform3DGroup();
            transform3DGroup.Children.Add(new TranslateTransform3D(0, -yoffset, 0));
            uiModel.Transform = transform3DGroup;

            return uiModel;
        }

        /// <summary>
        /// Swaps the material brush in place on each tracked sphere. Only the spheres change; tubes
        /// and the grid stay as they are.
        /// </summary>
        private void SyncSelection()
        {
            foreach (var p in _dataPoints)
            {
                var brush = p.Item1.IsSelected ? _selectionBrush : p.Item1.Line.Brush;

                var model = p.Item2.Model as GeometryModel3D;
                if (model != null)
                {
                    var material = model.Material as DiffuseMaterial;
                    // The brush is assigned only when it differs, so spheres that have not changed
                    // are left alone.
                    if (material != null && !Equals(material.Brush, brush))
                    {
                        material.Brush = brush;
                    }
                }
            }
        }

        /// <summary>
        /// Restarting the timer on each call lets rapid changes share one tick.
        /// </summary>
        private void RequestUpdate()
        {
            _needUpdate = true;
            _timer.Start();
        }

        #endregion

        /// <summary>
        /// Builds and fits at once, without waiting for the timer, so the first view appears
        /// framed.
        /// </summary>
        private void Viewport3D_Loaded(object sender, RoutedEventArgs e)
        {
            Update();
            ZoomFit();
        }

        private void ZoomFit_Click(object sender, RoutedEventArgs e)
        {
            ZoomFit(1000);
        }

        /// <summary>
        /// Pads the scene bounds by 1 unit on every side. The animation time is in milliseconds, so
        /// the menu command animates for one second.
        /// </summary>
        private void ZoomFit(double animationTime = 0)
        {
            if (Viewport3D != null && Viewport3D.Items.Count > 0)
            {
                var rect = Visual3DHelper.FindBounds(Viewport3D.Children);
                double offset = 1;
                var x = rect.SizeX + offset * 2;
                var y = rect.SizeY + offset * 2;
                var z = rect.SizeZ + offset * 2;
                // An empty bounds rectangle has negative sizes, so this check skips zooming when
                // nothing has extent.
                if (x > 0 && y > 0 && z > 0)
                {
                    rect = new Rect3D(rect.X - offset, rect.Y - offset, rect.Z - offset, x, y, z);
                    Viewport3D.ZoomExtents(rect, animationTime);
                }
            }
        }

        /// <summary>
        /// The control's ToolTip is the shared instance, so hovering anywhere would open it. The
        /// open is cancelled until a sphere has supplied data.
        /// </summary>
        protected override void OnToolTipOpening(ToolTipEventArgs e)
        {
            if (!(_toolTip.HasData))
            {
                _toolTip.IsOpen = false;
                e.Handled = true;
                return;
            }
        }

        /// <summary>
        /// Records where a right-button press starts, for comparison on release.
        /// </summary>
        private void Viewport3D_OnPreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            _mouseDownPosition = e.GetPosition(Viewport3D);
        }

        /// <summary>
        /// Marking the release as handled keeps the context menu from opening after a pan.
        /// </summary>
        private void Viewport3D_OnMouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (!_mouseDownPosition.HasValue) return;
            var mouseUpPosition = e.GetPosition(Viewport3D);
            var mouseDownPosition = _mouseDownPosition.Value;
            if (IsMousePanStarted(mouseDownPosition, mouseUpPosition))
            {
                PreventContextMenuOpening(e);
            }
        }

        /// <summary>
        /// Compares squared values so no square root is needed. A move of (6, 8) px gives 36 + 64 =
        /// 100, which meets the 10 px threshold and counts as a pan.
        /// </summary>
        private bool IsMousePanStarted(Point mouseDownPosition, Point mouseUpPosition)
        {
            return SquaredDistanceBetween(mouseDownPosition, mouseUpPosition) >= Math.Pow(_contextMenuOpeningThreshold, 2);
        }

        private static double SquaredDistanceBetween(Point p1, Point p2)
        {
            return 
                Math.Pow((p1.X - p2.X), 2) +
                Math.Pow((p1.Y - p2.Y), 2);
        }

        private static void PreventContextMenuOpening(RoutedEventArgs e)
        {
            e.Handled = true;
        }
    }
}
