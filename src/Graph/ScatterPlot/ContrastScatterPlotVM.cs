/*
 * Base view model for scatter plots of one numeric column against another. LoadColumnXAndY builds
 * float value retrievers, axis labels and a title from the chosen columns, or clears all of them
 * together. The retrievers then drive the row-validity test given to the shape and colour pickers
 * and the auto-scale range, which is padded, made symmetric for Fold columns, optionally shared by
 * both axes and rounded to nice ticks. The hovered row and its info list are also kept here for
 * the plot's tooltip.
 */
using System;
using System.Collections.Generic;
using System.Windows.Input;
using TACLibrary;
using TACLibrary.Config;
using TACResources;
using TACResources.Graph;
using TACResources.Table;

namespace TACViewerLibrary.Graph.ScatterPlot
{
  public abstract class ContrastScatterPlotVM : ContrastGraphTabVM
  {
    private string _labelX;
    /// <summary>
    /// Null until LoadColumnXAndY finds valid columns; IsRowValid and GetAutoScaleRange treat a
    /// null retriever as having no data.
    /// </summary>
    public IValueRetriever<float> XRetriever { get; protected set; }
    private string _labelY;
    public IValueRetriever<float> YRetriever { get; protected set; }
    public string LabelX
    {
      get { return _labelX; }
      protected set { this.SetField(ref _labelX, value, "LabelX"); }
    }

    public string LabelY
    {
      get { return _labelY; }
      protected set { this.SetField(ref _labelY, value, "LabelY"); }
    }

    /// <summary>
    /// When true, both axes get one shared range covering the X and Y extents.
    /// </summary>
    protected bool AutoScaleXandYTogether { get; set; }

    public ICommand ConfigureColorCommand { get; private set; }

    public override bool HasRangeX { get { return true; } }
    public override bool HasRangeY { get { return true; } }
    public override bool HasColX { get { return true; } }
    public override bool HasColY { get { return true; } }
    public override bool IsColXNumeric { get { return true; } }
    public override bool IsColYNumeric { get { return true; } }

    public ContrastScatterPlotVM(TACResult tacResult, string tabName, TableVM table, string colKeyX, string colKeyY, ViewerSetting settings, DefaultGraphOptions graphOptions)
      : base(tabName, table, colKeyX, colKeyY,
      new ShapePickerVM(table, "None"),
      new ColorPickerVM(table, "None"),
      settings,
      graphOptions)
    {
      // The pickers receive this class's row test; it depends on the retrievers, so it returns
      // false for every row until LoadColumnXAndY sets them.
      ShapePicker.IsRowValid = IsRowValid;
      ColorPicker.IsRowValid = IsRowValid;

      ConfigureColorCommand = new GenericCommand(ConfigureColor, null);
    }

    private void ConfigureColor()
    {
      // Colour setup opens only when a colour manager exists and reports that it can be
      // configured.
      if (ColorPicker != null && ColorPicker.ColorManager != null && ColorPicker.ColorManager.CanConfig)
        ColorPicker.ColorManager.ConfigureColor();
    }

    protected override void LoadColumnXAndY()
    {
      // Labels, title and retrievers are set or cleared together after the base picks the columns;
      // e.g. Y named "B" and X named "A" give the title "B vs A".
      base.LoadColumnXAndY();
      if (ColumnX != null && ColumnY != null && IsGraphColumnsValid())
      {
        LabelY = ColumnY.ColumnName;
        LabelX = ColumnX.ColumnName;
        GraphTitle = LabelY + " vs " + LabelX;
        XRetriever = ColumnX.GetFloatValueRetriever();
        YRetriever = ColumnY.GetFloatValueRetriever();
      }
      else
      {
        LabelY = null;
        LabelX = null;
        GraphTitle = null;
        XRetriever = null;
        YRetriever = null;
      }
    }

    private bool IsRowValid(RowVM row)
    {
      // A row counts only when both values can be read and neither is NaN.
      if (XRetriever == null || YRetriever == null)
        return false;

      float x, y;
      if (XRetriever.TryGetValue(row, out x) == false || float.IsNaN(x))
        return false;
      if (YRetriever.TryGetValue(row, out y) == false || float.IsNaN(y))
        return false;

      return true;
    }

    /// <summary>
    /// Takes extents from rows that passed the filter, and from rows that failed it unless
    /// ShowFilteredOnly is set, then shapes that span into the final axis ranges.
    /// </summary>
    protected override void GetAutoScaleRange(out GraphRange rangeX, out GraphRange rangeY)
    {
      // Sentinels: if no row gives both values, they stay at the extremes and the default ranges
      // are used below.
      double minX = double.MaxValue;
      double maxX = double.MinValue;
      double minY = double.MaxValue;
      double maxY = double.MinValue;
      if (XRetriever != null && YRetriever != null)
      {
        UpdateMinMax(Table.PassedCollection, ref minX, ref maxX, ref minY, ref maxY);
        if (!ShowFilteredOnly)
          UpdateMinMax(Table.FailedCollection, ref minX, ref maxX, ref minY, ref maxY);
      }

      if (Utils.IsMinOrMax(minY) || Utils.IsMinOrMax(maxY)
        || Utils.IsMinOrMax(minX) || Utils.IsMinOrMax(maxX))
      {
        rangeX = GraphRange.Default;
        rangeY = GraphRange.Default;
      }
      else
      {
        // Axes on Fold columns are made symmetric around zero below.
        var rangeXIsFixed = ColumnX != null && ColumnX.ColumnType == TACLibrary.Table.TableColumnType.Fold;
        var rangeYIsFixed = ColumnY != null && ColumnY.ColumnType == TACLibrary.Table.TableColumnType.Fold;

        // 2.5% padding on each side; e.g. X from 0 to 10 becomes -0.25 to 10.25.
        double ySpace = (maxY - minY) * 0.025;
        double xSpace = (maxX - minX) * 0.025;
        minY -= ySpace;
        maxY += ySpace;
        minX -= xSpace;
        maxX += xSpace;

        if (rangeXIsFixed)
        {
          // Uses the larger magnitude on both sides; e.g. -0.25..10.25 becomes -10.25..10.25.
          double range = Math.Max(Math.Abs(minX), Math.Abs(maxX));
          minX = -range;
          maxX = range;
        }
        if (rangeYIsFixed)
        {
          double range = Math.Max(Math.Abs(minY), Math.Abs(maxY));
          minY = -range;
          maxY = range;
        }

        if (AutoScaleXandYTogether)
        {
          // The shared range spans both axes' padded extents.
          rangeX = new GraphRange(Math.Min(minY, minX), Math.Max(maxY, maxX));
          rangeY = rangeX;
        }
        else
        {
          rangeX = new GraphRange(minX, maxX);
          rangeY = new GraphRange(minY, maxY);
        }
      }

      // When all values are equal to v, the range widens to v-|v|..v+|v|; e.g. 5 becomes 0..10.
      if (rangeX.Min == rangeX.Max)
        rangeX = new GraphRange(rangeX.Min - Math.Abs(rangeX.Min), rangeX.Max + Math.Abs(rangeX.Max));
      if (rangeY.Min == rangeY.Max)
        rangeY = new GraphRange(rangeY.Min - Math.Abs(rangeY.Min), rangeY.Max + Math.Abs(rangeY.Max));

      // Still equal only when the single value was 0, which gives -1..1.
      if (rangeX.Min == rangeX.Max)
        rangeX = new GraphRange(rangeX.Max - 1, rangeX.Max + 1);
      if (rangeY.Min == rangeY.Max)
        rangeY = new GraphRange(rangeY.Max - 1, rangeY.Max + 1);

      // Rounded last, so padding and symmetry are computed on raw extents before snapping to the
      // tick counts.
      rangeX = GraphHelper.RoundToNiceRange(rangeX, NumOfTicksX);
      rangeY = GraphHelper.RoundToNiceRange(rangeY, NumOfTicksY);
    }

    /// <summary>
    /// Widens the running extents in place; a row is skipped when either value is missing or NaN.
    /// </summary>
    private void UpdateMinMax(IEnumerable<RowVM> rows, ref double minX, ref double maxX, ref double minY, ref double maxY)
    {
      foreach (var row in rows)
      {
        float valueX;
        if (XRetriever.TryGetValue(row, out valueX) == false)
          valueX = float.NaN;
        float valueY;
        if (YRetriever.TryGetValue(row, out valueY) == false)
          valueY = float.NaN;

        if (float.IsNaN(valueX) || float.IsNaN(valueY))
          continue;
        if (valueX < minX)
          minX = valueX;
        if (valueX > maxX)
          maxX = valueX;

        if (valueY < minY)
          minY = valueY;
        if (valueY > maxY)
          maxY = valueY;
      }
    }

    private RowVM _mouseOverItem;
    /// <summary>
    /// Setting the same row again does nothing; any change raises the notification and then
    /// recomputes MouseOverInfo.
    /// </summary>
    public RowVM MouseOverItem
    {
      get { return _mouseOverItem; }
      set
      {
        if (_mouseOverItem == value)
          return;

        _mouseOverItem = value;
        this.OnPropertyChanged("MouseOverItem");
        MouseOverInfo = GetMouseOverInfo();
      }
    }

    /// <summary>
    /// Null when nothing is hovered or there is no table; otherwise the table's info pairs for the
    /// hovered row.
    /// </summary>
    protected virtual List<Tuple<string, string>> GetMouseOverInfo()
    {
      if (MouseOverItem == null || Table == null)
        return null;
      return Table.GetRowInfo(MouseOverItem);
    }

    private List<Tuple<string, string>> _moveOverInfo;
    public List<Tuple<string, string>> MouseOverInfo
    {
      get { return _moveOverInfo; }
      // Raises the notification on every assignment, even when the value is unchanged.
      private set
      {
        _moveOverInfo = value;
        this.OnPropertyChanged("MouseOverInfo");
      }
    }

    protected override System.Windows.FrameworkElement CreateNewView()
    {
      return new ScatterPlotView();
    }
  }
}
