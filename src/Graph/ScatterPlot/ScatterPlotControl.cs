/*
 * Renders the contrast scatter plot into a WriteableBitmap from the ContrastScatterPlotVM in the
 * DataContext. It draws in three passes: rows that failed the filter in gray (unless only filtered
 * rows are shown), then passing rows in the colour picker's colour, then selection marks. Each
 * hit-testable dot's square and centre go into _locations for hover, click and lasso handling.
 * Clicks and lassos change the table's selection, with Ctrl or Shift adding to or toggling it.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using TACResources;
using TACResources.Graph;
using TACResources.Table;

namespace TACViewerLibrary.Graph.ScatterPlot
{
  public class ScatterPlotControl : GraphControl<RowVM>
  {
    /// <summary>
    /// Defaults to true; when false, OnGraphMouseMove returns at once and no tooltip opens.
    /// </summary>
    public static readonly DependencyProperty ShowToolTipProperty = DependencyProperty.Register("ShowToolTip", typeof(bool), typeof(ScatterPlotControl), new FrameworkPropertyMetadata(true));

    private readonly TupleGraphToolTip _toolTip;

    public ScatterPlotControl()
    {
      _toolTip = new TupleGraphToolTip();
      _toolTip.Placement = PlacementMode.Relative;
      _toolTip.PlacementTarget = this;

      ToolTip = _toolTip;
    }

    /// <summary>
    /// Light gray converted once to the bitmap's integer colour form for all failed-row dots.
    /// </summary>
    private static readonly int _filterColor = WriteableBitmapExtensions.ConvertColor(Colors.LightGray);

    protected override void OnDraw(WriteableBitmap bitmap, int width, int height)
    {
      var vm = this.DataContext as ContrastScatterPlotVM;
      if (vm == null || vm.Table == null || !vm.IsGraphValid)
        return;
      var xCol = vm.ColumnX;
      var yCol = vm.ColumnY;
      if (xCol == null || yCol == null)
        return;

      var shapeManager = vm.ShapePicker == null ? null : vm.ShapePicker.ShapeManager;
      var colorManager = vm.ColorPicker == null ? null : vm.ColorPicker.ColorManager;

      var onlyShowFiltered = vm.ShowFilteredOnly;

      // When the table itself shows filtered rows only, gray dots are drawn but not added to
      // _locations, so they can't be hovered, clicked or lassoed.
      bool showAllMatchedProbesets = vm.Table.ShowFilteredOnly;

      IValueRetriever<float> xValue = vm.XRetriever;
      IValueRetriever<float> yValue = vm.YRetriever;

      var yMin = RangeY.Min;
      var yMax = RangeY.Max;
      var xMin = RangeX.Min;
      var xMax = RangeX.Max;

      // Pixels per data unit; e.g. width 400 over an X range of -2..2 gives 100.
      var yScale = height / (yMax - yMin);
      var xScale = width / (xMax - xMin);

      // A zero scale draws nothing.
      if (yScale == 0 || xScale == 0)
        return;

      // Cleared only once the view model, columns and scales have passed the checks above.
      _locations.Clear();

      Rectangle graphBound = new Rectangle(0, 0, width, height);

      var labelSize = LabelSize;

      GraphShape defaultShape = vm.DefaultGraphShape;

      if (!onlyShowFiltered)
      {
        foreach (var row in vm.Table.FailedCollection)
        {
          float x, y;
          if (!GetValue(xValue, yValue, row, out x, out y))
            continue;

          System.Drawing.Point point = GetPoint(x, y, yMin, yMax, xMin, xMax, xScale, yScale);
          // A labelSize square centred on the point; e.g. labelSize 8 at (100, 50) gives an 8x8
          // square at (96, 46).
          System.Drawing.Rectangle dataRect = new System.Drawing.Rectangle(point.X - labelSize / 2, point.Y - labelSize / 2, labelSize, labelSize);

          // Only dots entirely outside the plot area are skipped; dots partly on the edge are
          // still drawn.
          if (!dataRect.IntersectsWith(graphBound))
            continue;

          DrawDataPoint(bitmap, dataRect, _filterColor, -1, GetShape(row, shapeManager, defaultShape));

          if (!showAllMatchedProbesets)
            _locations.Add(new Tuple<RowVM, System.Drawing.Rectangle, System.Drawing.Point>(row, dataRect, point));
        }
      }

      // Passing rows are drawn after failed ones, so they sit on top and are always hit-testable.
      foreach (var row in vm.Table.PassedCollection)
      {
        float x, y;
        if (!GetValue(xValue, yValue, row, out x, out y))
          continue;

        System.Drawing.Point point = GetPoint(x, y, yMin, yMax, xMin, xMax, xScale, yScale);
        System.Drawing.Rectangle dataRect = new System.Drawing.Rectangle(point.X - labelSize / 2, point.Y - labelSize / 2, labelSize, labelSize);

        if (!dataRect.IntersectsWith(graphBound))
          continue;

        // Without a colour manager, rows use RoyalBlue; the fill is drawn at half alpha with a
        // full-colour border.
        System.Windows.Media.Color color = colorManager == null ? Colors.RoyalBlue : colorManager.GetColor(row);
        DrawDataPoint(bitmap,
                      dataRect,
                      ResourceUtils.GetAlphaColor(color, 0.5).ConvertColor(),
                      color.ConvertColor(),
                      GetShape(row, shapeManager, defaultShape));
        _locations.Add(new Tuple<RowVM, System.Drawing.Rectangle, System.Drawing.Point>(row, dataRect, point));
      }

      // Every selected row with both values and a square touching the plot area gets a mark,
      // whether or not its own dot was drawn above.
      foreach (var item in vm.Table.Collection.SelectedRows)
      {
        float x, y;
        if (!GetValue(xValue, yValue, item, out x, out y))
          continue;

        System.Drawing.Point point = GetPoint(x, y, yMin, yMax, xMin, xMax, xScale, yScale);
        System.Drawing.Rectangle dataRect = new System.Drawing.Rectangle(point.X - labelSize / 2, point.Y - labelSize / 2, labelSize, labelSize);

        if (!dataRect.IntersectsWith(graphBound))
          continue;

        DrawSelectionPoint(bitmap, point, labelSize);
      }
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private GraphShape GetShape(RowVM row, ShapeManagerVM shapeManager, GraphShape defaultShape)
    {
      if (shapeManager != null)
        return shapeManager.GetShape(row);
      return defaultShape;
    }

    private bool GetValue(IValueRetriever<float> xRetriever, IValueRetriever<float> yRetriever, RowVM row, out float x, out float y)
    {
      // If reading X fails, the Y retriever is never called, so both outputs are set to NaN here;
      // the result is false for any NaN.
      if (!xRetriever.TryGetValue(row, out x) || !yRetriever.TryGetValue(row, out y))
      {
        x = float.NaN;
        y = float.NaN;
      }
      return !float.IsNaN(x) && !float.IsNaN(y);
    }

    protected override void OnItemClicked(RowVM item)
    {
      var vm = this.DataContext as ContrastScatterPlotVM;
      if (vm != null && vm.Table != null && item != null)
      {
        // With Ctrl or Shift held, a click toggles the row in the selection; a plain click
        // replaces the selection with the row and scrolls to it.
        if (ResourceUtils.IsControlPressed || ResourceUtils.IsShiftPressed)
        {
          if (item.IsSelected)
          {
            // Selecting every other selected row removes the clicked one.
            vm.Table.Collection.Select(vm.Table.Collection.SelectedRows.Where(r => r != item).ToList());
          }
          else
          {
            var rows = vm.Table.Collection.SelectedRows.ToList();
            rows.Add(item);
            vm.Table.Collection.Select(rows);
            // Only adding a row scrolls to it; removing one leaves the table where it is.
            vm.Table.RowToScrollTo = item;
          }
        }
        else
        {
          vm.Table.Collection.Select(item);
          vm.Table.ScrollToSelection();
        }
      }
    }

    protected override void OnDragStart()
    {
      _toolTip.IsOpen = false;
      _toolTip.SetData(null);
      base.OnDragStart();
    }

    /// <summary>
    /// Sets MouseOverItem before reading MouseOverInfo, because that setter is what fills
    /// MouseOverInfo for the new row.
    /// </summary>
    protected override void OnGraphMouseMove(MouseEventArgs e)
    {
      if (!ShowToolTip)
        return;

      var vm = this.DataContext as ContrastScatterPlotVM;
      if (vm == null)
        return;

      var point = e.GetPosition(this);
      RowVM item;
      if (Find(point, LabelSize, out item))
      {
        vm.MouseOverItem = item;
        _toolTip.SetData(vm.MouseOverInfo);

        _toolTip.HorizontalOffset = point.X + 6;
        _toolTip.VerticalOffset = point.Y + 20;
        _toolTip.IsOpen = true;
      }
      else
      {
        // Clearing the hovered row also sets MouseOverInfo to null through the view model's
        // setter.
        vm.MouseOverItem = null;
        _toolTip.IsOpen = false;
        _toolTip.SetData(null);
      }
    }

    public bool ShowToolTip
    {
      get { return (bool)GetValue(ShowToolTipProperty); }
      set { SetValue(ShowToolTipProperty, value); }
    }

    protected override void OnMouseLeave(MouseEventArgs e)
    {
      // Clears the view model's hovered row, then hides and clears the tooltip and marks the event
      // handled.
      var vm = this.DataContext as ContrastScatterPlotVM;
      if (vm != null)
        vm.MouseOverItem = null;

      if (_toolTip.IsOpen)
        _toolTip.IsOpen = false;
      _toolTip.SetData(null);
      e.Handled = true;
      base.OnMouseLeave(e);
    }

    protected override void OnLassoCompleted(List<RowVM> lassoItems)
    {
      var vm = this.DataContext as ContrastScatterPlotVM;
      if (vm != null && vm.Table != null)
      {
        // With Ctrl or Shift held, the lasso adds to the current selection; the HashSet merges
        // rows that were already selected.
        if (ResourceUtils.IsControlPressed || ResourceUtils.IsShiftPressed)
        {
          HashSet<RowVM> rowHash = new HashSet<RowVM>();
          foreach (var row in vm.Table.Collection.SelectedRows)
            rowHash.Add(row);
          foreach (var row in lassoItems)
            rowHash.Add(row);
          vm.Table.Collection.Select(rowHash);
        }
        else
        {
          vm.Table.Collection.Select(lassoItems);
        }
        vm.Table.ScrollToSelection();
      }
    }

    protected override void OnMouseRightButtonDown(MouseButtonEventArgs e)
    {
      var vm = this.DataContext as ContrastScatterPlotVM;
      // With at least one row selected, a right press is marked handled and the plot redrawn
      // before base handling runs.
      if (vm != null && vm.Table != null && vm.Table.Collection.SelectionCount > 0)
      {
        e.Handled = true;
        InvalidateVisual();
      }

      base.OnMouseRightButtonDown(e);
    }
  }
}
