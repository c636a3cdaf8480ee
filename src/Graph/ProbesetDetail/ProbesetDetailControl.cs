/*
 * Draws a bar-and-dot chart with GDI. Each group gets one bar whose top sits at the group's
 * signal, and the group's samples are scattered as dots over that bar. Selected samples then get
 * rings drawn around them. Every drawn sample's rectangle and centre go into _locations, which the
 * hover lookup through Find searches. Clicks and lassos pass the chosen samples to the
 * ProbesetDetailTabVM found in the DataContext.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using TACLibrary;
using TACResources;
using TACResources.Graph;

namespace TACViewerLibrary.Graph.ProbesetDetail
{
  public class ProbesetDetailControl : GraphControlGDI<ProbesetSample>
  {
    /// <summary>
    /// One static pen, 2 pixels wide in SelectionColor, shared by every instance to ring selected
    /// samples.
    /// </summary>
    private static readonly System.Drawing.Pen _mySelectionPen = new System.Drawing.Pen(SelectionColor, 2);

    /// <summary>
    /// AffectsRender makes a new Groups list redraw the control.
    /// </summary>
    public static readonly DependencyProperty GroupsProperty = DependencyProperty.Register("Groups", typeof(List<ProbesetDetailGroup>), typeof(ProbesetDetailControl), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender));

    /// <summary>
    /// Defaults to true; when false, OnGraphMouseMove returns at once and no tooltip opens.
    /// </summary>
    public static readonly DependencyProperty ShowToolTipProperty = DependencyProperty.Register("ShowToolTip", typeof(bool), typeof(ProbesetDetailControl), new FrameworkPropertyMetadata(true));

    private readonly TupleGraphToolTip _toolTip;

    /// <summary>
    /// The tooltip is placed relative to this control; OnGraphMouseMove sets its offsets from the
    /// cursor on each move.
    /// </summary>
    public ProbesetDetailControl()
    {
      _toolTip = new TupleGraphToolTip();
      _toolTip.Placement = PlacementMode.Relative; 
      _toolTip.PlacementTarget = this;

      ToolTip = _toolTip;
    }

    protected override void DrawGraphics(Graphics graphics, int width, int height)
    {
      // Cleared before the early returns below, so an empty or invalid chart leaves no stale hit
      // areas from the last draw.
      _locations.Clear();

      var groups = Groups;
      var rangeY = RangeY;
      // Equal Min and Max would make the division on the next lines blow up, so nothing is drawn.
      if (groups == null || groups.Count == 0 || rangeY.Min == rangeY.Max)
        return;

      // The width is split into 2n+1 equal slots, with bars in the odd slots and gaps between
      // them; e.g. width 500 with 2 groups gives 100-pixel slots and bars at x=100 and x=300.
      double barSize = width / (groups.Count * 2.0 + 1);
      int barSizeInt = (int)Math.Round(barSize);

      // Pixels per data unit; e.g. height 200 over a range of 0..10 gives 20.
      double yScale = height / (rangeY.Max - rangeY.Min);
      // An inverted range or a bar under half a pixel wide draws nothing.
      if (yScale <= 0 || barSizeInt <= 0)
        return;

      int labelSize = LabelSize;
      int labelSizeHalf = labelSize / 2;

      int totalSample = groups.Sum(g => g.Samples.Count);
      // Above 250 samples, anti-aliasing is turned off to keep redraws fast.
      graphics.SmoothingMode = totalSample > 250 ? SmoothingMode.HighSpeed : SmoothingMode.AntiAlias;

      // Fixed seed, so each redraw gives the same horizontal jitter and dots don't jump between
      // repaints.
      Random random = new Random(1);
      for (int i = 0; i < groups.Count; i++)
      {
        var group = groups[i];

        int x = (int)Math.Round(barSize + barSize * i * 2.0);
        var color = ResourceUtils.IndexToColor2(i);
        // A NaN signal skips only the bar; the group's samples are still drawn.
        if (!float.IsNaN(group.Signal))
        {
          var y = GetY(group.Signal, rangeY, yScale);
          var h = height - y;
          // A signal below rangeY.Min gives y below the bottom edge, so the height would be
          // negative and is clamped to 0.
          if (h < 0)
            h = 0;
          graphics.FillRectangle(CreateBrush(ResourceUtils.GetAlphaColor(color, 0.5)), x, y, barSizeInt, h);
          graphics.DrawRectangle(CreatePen(color, 1), x, y, barSizeInt, h);
        }

        // Samples that failed the filter are drawn first in light gray, so the coloured passing
        // samples paint over them.
        var sampleBrushNotPassed = CreateBrush(Colors.LightGray);
        var border = Pens.Black;
        foreach (var item in group.Samples)
        {
          if (item.Row.PassedFilter)
            continue;
          DrawSample(graphics, item, sampleBrushNotPassed, border, rangeY, yScale, x, barSize, random, labelSizeHalf, labelSize);
        }

        var sampleBrushPassed = CreateBrush(color);
        foreach (var item in group.Samples)
        {
          if (!item.Row.PassedFilter)
            continue;
          DrawSample(graphics, item, sampleBrushPassed, border, rangeY, yScale, x, barSize, random, labelSizeHalf, labelSize);
        }
      }

      // Rings are drawn after all dots so no later dot covers them; each ring is 3 pixels larger
      // than the dot on every side.
      foreach (var item in _locations)
      {
        if (item.Item1.Row.IsSelected)
        {
          //note, not scaling DPI 
          var r = item.Item2;
          System.Drawing.Rectangle selectionRect = new System.Drawing.Rectangle(r.X - 3, r.Y - 3, r.Width + 6, r.Height + 6);
          graphics.DrawEllipse(_mySelectionPen, selectionRect);
        }
      }
    }

    private void DrawSample(Graphics graphics,
                            ProbesetSample sample,
                            System.Drawing.Brush sampleBrush,
                            System.Drawing.Pen border, GraphRange rangeY,
                            double yScale, int x,
                            double barSize,
                            Random random,
                            int labelSizeHalf, int labelSize)
    {
      // NaN samples are neither drawn nor recorded and use no random number.
      if (float.IsNaN(sample.Signal))
        return;

      var y = GetY(sample.Signal, rangeY, yScale);

      // Jitter keeps dots within the middle half of the bar; e.g. x=100 and barSize=100 gives
      // sampleX between 125 and 175.
      int sampleX = (int)Math.Round(x + barSize / 4 + random.NextDouble() * barSize / 2);
      System.Drawing.Rectangle rect = new System.Drawing.Rectangle(sampleX - labelSizeHalf, y - labelSizeHalf, labelSize, labelSize);
      System.Drawing.Point point = new System.Drawing.Point(sampleX, y);

      // Recorded here so hover, click and lasso handling can find this sample at this spot.
      _locations.Add(new Tuple<ProbesetSample, System.Drawing.Rectangle, System.Drawing.Point>(sample, rect, point));

      graphics.FillEllipse(sampleBrush, rect);
      graphics.DrawEllipse(border, rect);
    }

    protected override void OnDragStart()
    {
      // Hides and clears the tooltip so it doesn't stay open while dragging.
      _toolTip.IsOpen = false;
      _toolTip.SetData(null);
      base.OnDragStart();
    }

    protected override void OnGraphMouseMove(MouseEventArgs e)
    {
      if (!ShowToolTip)
        return;

      var vm = DataContext as ProbesetDetailTabVM;
      if (vm == null)
        return;

      var point = e.GetPosition(this);
      ProbesetSample item;
      // On a hit, the tooltip shows the view model's info for that sample, 6 pixels right of and
      // 20 pixels below the cursor; a miss hides and clears it.
      if (Find(point, LabelSize, out item))
      {
        _toolTip.SetData(vm.GetSampleInfo(item));

        _toolTip.HorizontalOffset = point.X + 6;
        _toolTip.VerticalOffset = point.Y + 20;
        _toolTip.IsOpen = true;
      }
      else
      {
        _toolTip.IsOpen = false;
        _toolTip.SetData(null);
      }
    }

    protected override void OnMouseLeave(MouseEventArgs e)
    {
      // The tooltip is always cleared on leave, and the event is marked handled before the base
      // runs.
      if (_toolTip.IsOpen)
        _toolTip.IsOpen = false;
      _toolTip.SetData(null);
      e.Handled = true;
      base.OnMouseLeave(e);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static int GetY(float value, GraphRange range, double yScale)
    {
      // Maps a value to a pixel row with range.Max at the top; e.g. range 0..10, yScale 20 and
      // value 7.5 give (10-7.5)*20 = 50.
      return (int)Math.Round((range.Max - value) * yScale);
    }

    protected override void OnLassoCompleted(List<ProbesetSample> lassoItems)
    {
      var vm = DataContext as ProbesetDetailTabVM;
      // Does nothing when the DataContext is not a ProbesetDetailTabVM.
      if (vm != null)
        vm.SelectPoints(lassoItems);
    }

    protected override void OnItemClicked(ProbesetSample item)
    {
      var vm = DataContext as ProbesetDetailTabVM;
      // A click selects just the clicked sample as a one-item sequence before the base handling
      // runs.
      if (vm != null && item != null)
        vm.SelectPoints(item.ToEnumerable());
      base.OnItemClicked(item);
    }

    public List<ProbesetDetailGroup> Groups
    {
      get { return (List<ProbesetDetailGroup>)GetValue(GroupsProperty); }
      set { SetValue(GroupsProperty, value); }
    }

    public bool ShowToolTip
    {
      get { return (bool)GetValue(ShowToolTipProperty); }
      set { SetValue(ShowToolTipProperty, value); }
    }
  }
}
