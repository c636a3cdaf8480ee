/*
 * Graph tab that draws one line per condition column of the current contrast across the PSR rows
 * of the selected transcript cluster, showing signal, normalized or splicing index values. It
 * listens to two tables. Column or contrast changes in the PSR table mark the graph for update.
 * Selection and column changes in the gene table, and column changes in either table's accessor,
 * rebuild the annotation list for the selected gene. Initialize chooses the columns for the mode,
 * orders PSR rows by genomic position from the structure reader, and sets Lines and Message before
 * calling the base. OnDispose detaches every handler the constructor attached.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using TACLibrary;
using TACLibrary.Config;
using TACLibrary.Table;
using TACResources;
using TACResources.Graph;
using TACResources.Table;
using TACResources.ViewModels;
using TACViewerLibrary.Graph;

namespace TACViewerLibrary.AltSplice.Splicing3DLineGraph
{
    public class Splicing3DLineGraphTabVM : OnDemandGraphTabVM
    {
        #region Fields

        /// <summary>
        /// Supplies the splicing structure whose PSR positions set the order of the points.
        /// </summary>
        private readonly SplicingStructureReader _structureReader;

        /// <summary>
        /// Replaced whole by Initialize on each rebuild; never edited in place.
        /// </summary>
        private List<LineData> _lines;

        /// <summary>
        /// Held apart from _tcTable so its ColumnsChanged handler can still be detached.
        /// </summary>
        private ITableAccessor _tableAccessor;
        private TableVM _tcTable;
        private AltSpliceTableVM _pjTable;

        /// <summary>
        /// Changed only through SetDisplayMode.
        /// </summary>
        private LineDisplayMode _displayMode;
        /// <summary>
        /// Starts empty; LoadAnnotations replaces it with null whenever no gene row is selected.
        /// </summary>
        private List<Tuple<string, string>> _annotations = new List<Tuple<string, string>>(0);

        private string _message;

        #endregion

        #region Properties

        public List<LineData> Lines
        {
            get
            {
                return _lines;
            }
            private set
            {
                _lines = value;
                OnPropertyChanged();
            }
        }

        public override GraphType GraphType
        {
            get
            {
                return GraphType.Splicing3DLinePlot;
            }
        }

        public LineDisplayMode DisplayMode
        {
            get
            {
                return _displayMode;
            }
        }

        /// <summary>
        /// Null, not an empty list, when the gene table has no selected row.
        /// </summary>
        public List<Tuple<string, string>> Annotations
        {
            get
            {
                return _annotations;
            }
            set
            {
                _annotations = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Radio-style setter: true switches the mode and schedules an update, while false is
        /// ignored because another mode's setter makes the change.
        /// </summary>
        public bool IsSignal
        {
            get
            {
                return _displayMode == LineDisplayMode.Signal;
            }
            set
            {
                if (value)
                {
                    SetDisplayMode(LineDisplayMode.Signal, true);
                }
            }
        }

        public bool IsNormalized
        {
            get
            {
                return _displayMode == LineDisplayMode.Normalized;
            }
            set
            {
                if (value)
                {
                    SetDisplayMode(LineDisplayMode.Normalized, true);
                }
            }
        }

        public bool IsSplicingIndex
        {
            get
            {
                return _displayMode == LineDisplayMode.SplicingIndex;
            }
            set
            {
                if (value)
                {
                    SetDisplayMode(LineDisplayMode.SplicingIndex, true);
                }
            }
        }

        /// <summary>
        /// Recomputed on each Initialize from the current contrast's columns.
        /// </summary>
        public bool HasNormalized
        {
            get;
            private set;
        }

        public bool HasSplicingIndex
        {
            get;
            private set;
        }

        public string Message
        {
            get
            {
                return _message;
            }
            set
            {
                SetField(ref _message, value);
            }
        }

        /// <summary>
        /// Only the Y range can be set; this graph has no X range and no column pickers.
        /// </summary>
        public override bool HasRangeX
        {
            get
            {
                return false;
            }
        }

        public override bool HasRangeY
        {
            get
            {
                return true;
            }
        }

        public override bool HasColX
        {
            get
            {
                return false;
            }
        }

        public override bool HasColY
        {
            get
            {
                return false;
            }
        }

        public override bool IsColXNumeric
        {
            get
            {
                return false;
            }
        }

        public override bool IsColYNumeric
        {
            get
            {
                return false;
            }
        }

        #endregion

        #region Constructor

        /// <summary>
        /// Every handler attached here is detached in OnDispose; LoadAnnotations runs once so the
        /// annotations match the gene selection at creation.
        /// </summary>
        public Splicing3DLineGraphTabVM(AltSpliceTableVM pjTable, TableVM tcTable, ViewerSetting settings, SplicingStructureReader structureReader) : base("3D Line Plot", pjTable, null, null, null, null, settings, new DefaultGraphOptions())
        {
            _pjTable = pjTable;
            _pjTable.CurrentColumnsChanged += _pjTable_CurrentColumnsChanged;
            _pjTable.CurrentContrastChanged += _pjTable_CurrentContrastChanged;
            _pjTable.TableAccessor.ColumnsChanged += _pjTableAccessor_ColumnsChanged;

            _tcTable = tcTable;
            _tcTable.Collection.SelectionChanged += _tcTable_SelectionChanged;
            _tcTable.CurrentColumnsChanged += _tcTable_CurrentColumnsChanged;
            _tableAccessor = _tcTable.TableAccessor;
            _tableAccessor.ColumnsChanged += _tableAccessor_ColumnsChanged;

            _structureReader = structureReader;

            LoadAnnotations();
        }

        private void _pjTableAccessor_ColumnsChanged(ITableAccessor arg1, List<TableAccessorColumnChangeEventArgs> arg2)
        {
            LoadAnnotations();
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Only a row still present in the PSR table's current collection is selected, with the
        /// Control key state as a modifier, and the table then scrolls to it.
        /// </summary>
        public void RaiseDataPointClicked(LineDataPoint dataPoint)
        {
            if (_pjTable != null && _tcTable != null && dataPoint != null && ((List<RowVM>)_pjTable.Collection).Contains(dataPoint.Row))
            {
                _pjTable.SelectRowWithModifiers(dataPoint.Row, false, ResourceUtils.IsControlPressed);
                _pjTable.RowToScrollTo = dataPoint.Row;
            }
        }

        #endregion

        #region Event Handlers

        private void _tcTable_CurrentColumnsChanged(object sender, DatabindableEventArgs e)
        {
            LoadAnnotations();
        }

        private void _tcTable_SelectionChanged(object sender, EventArgs e)
        {
            LoadAnnotations();
        }

        private void _tableAccessor_ColumnsChanged(ITableAccessor arg1, List<TableAccessorColumnChangeEventArgs> arg2)
        {
            LoadAnnotations();
        }

        /// <summary>
        /// Uses the first selected gene row: an ID tuple comes first, then one tuple for each
        /// non-ID gene or annotation column with a non-empty value, so a row with one filled
        /// annotation column yields two tuples.
        /// </summary>
        private void LoadAnnotations()
        {
            // Event handlers may still fire after disposal or after the gene table is released;
            // nothing changes then.
            if (_tcTable == null || Disposed)
            {
                return;
            }

            List<Tuple<string, string>> tuples = null;

            RowVM row = _tcTable.Collection.SelectedRows.FirstOrDefault();
            if (row != null)
            {
                tuples = new List<Tuple<string, string>>();
                tuples.Add(new Tuple<string, string>("ID", row.ID));
                foreach (ColumnVM column in _tcTable.CurrentColumns)
                {
                    if (column.IsIDColumn)
                    {
                        continue;
                    }

                    if (column.ColumnType == TableColumnType.Gene || column.ColumnType == TableColumnType.Annotation)
                    {
                        string value = ResourceUtils.GetValue<string>(column.GetStringValueRetriever(false), row, null);
                        if (!string.IsNullOrEmpty(value))
                        {
                            tuples.Add(new Tuple<string, string>(column.ColumnName, value));
                        }
                    }
                }
            }

            Annotations = tuples;
        }

        private void _pjTable_CurrentContrastChanged(object sender, EventArgs e)
        {
            NeedUpdate();
        }

        private void _pjTable_CurrentColumnsChanged(object sender, DatabindableEventArgs e)
        {
            NeedUpdate();
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// An unchanged mode returns early with no notification; update is false when the caller is
        /// Initialize, which is already rebuilding.
        /// </summary>
        private void SetDisplayMode(LineDisplayMode displayMode, bool update)
        {
            if (_displayMode == displayMode)
            {
                return;
            }
            _displayMode = displayMode;
            // All four names are raised so the three mode flags and DisplayMode stay consistent in
            // bindings.
            OnPropertyChanged(nameof(DisplayMode), nameof(IsSignal), nameof(IsNormalized), nameof(IsSplicingIndex));
            if (update)
            {
                NeedUpdate();
            }
        }
        #endregion

        #region Protected Methods

        /// <summary>
        /// A scheduled update rebuilds everything through Initialize.
        /// </summary>
        protected override void Update()
        {
            Initialize();
        }

        /// <summary>
        /// Lines come from the collection, not the selection, so a selection change only bumps
        /// RefreshFlag instead of rebuilding.
        /// </summary>
        protected override void OnTableSelectionChanged()
        {
            RefreshFlag++;
        }

        /// <summary>
        /// Filtering or sorting changes which PSR rows exist, so the lines are rebuilt; sortOnly is
        /// not used.
        /// </summary>
        protected override void OnTableCollectionChanged(bool sortOnly)
        {
            NeedUpdate();
        }

        protected override FrameworkElement CreateNewView()
        {
            return new Splicing3DLineGraphView();
        }

        #endregion

        #region Protected Methods 

        /// <summary>
        /// X always uses the default range. Y spans all non-NaN point values, padded by 2.5% of the
        /// spread on each side and then rounded; min 2 and max 10 give 1.8 to 10.2 before rounding.
        /// </summary>
        protected override void GetAutoScaleRange(out GraphRange rangeX, out GraphRange rangeY)
        {
            rangeX = GraphRange.Default;

            if (Lines != null && Lines.Count > 0)
            {
                double min = double.MaxValue;
                double max = double.MinValue;

                foreach (LineData line in Lines)
                {
                    foreach (LineDataPoint point in line.DataPoints)
                    {
                        double value = point.Value;
                        if (double.IsNaN(value))
                        {
                            continue;
                        }
                        min = Math.Min(value, min);
                        max = Math.Max(value, max);
                    }
                }

                // If every value was NaN, min and max keep their starting extremes and the default
                // range is used.
                if (Utils.IsMinOrMax(min) || Utils.IsMinOrMax(max))
                {
                    rangeY = GraphRange.Default;
                    return;
                }

                double delta = (max - min) * 0.025;
                rangeY = new GraphRange(min - delta, max + delta);
                rangeY = GraphHelper.RoundToNiceRange(rangeY, 5);
                // A flat range is widened by its own magnitude (4 to 4 becomes 0 to 8); at zero
                // that does nothing, so the next check widens it to -1 to 1.
                if (rangeY.Min == rangeY.Max)
                {
                    rangeY = new GraphRange(rangeY.Min - Math.Abs(rangeY.Min), rangeY.Max + Math.Abs(rangeY.Max));
                }
                if (rangeY.Min == rangeY.Max)
                {
                    rangeY = new GraphRange(rangeY.Min - 1, rangeY.Max + 1);
                }
            }
            else
            {
                rangeY = GraphRange.Default;
            }
        }

        #endregion

        #region Methods

        private LineDataPoint _lastDataPoint;
        private List<Tuple<string, string>> _lastDataPointContents;

        /// <summary>
        /// Caches the contents for the last point: the same point object returns the cached list,
        /// and null clears the cache and returns null.
        /// </summary>
        public List<Tuple<string, string>> GetToolTipContents(LineDataPoint dataPoint)
        {
            if (dataPoint == null)
            {
                _lastDataPointContents = null;
            }
            else if (dataPoint == _lastDataPoint)
            {
                return _lastDataPointContents;
            }
            else
            {
                _lastDataPointContents = new List<Tuple<string, string>>(2);
                _lastDataPointContents.Add(new Tuple<string, string>("ID", dataPoint.Row.ID));
                _lastDataPointContents.Add(new Tuple<string, string>(dataPoint.Line.Name, Utils.RoundDoubleToString(dataPoint.Value)));
            }
            _lastDataPoint = dataPoint;
            return _lastDataPointContents;
        }

        #endregion

        #region Override Methods

        public override void Initialize()
        {
            // After disposal _pjTable is null, so this also covers a rebuild requested late.
            if (Disposed || _pjTable == null)
            {
                return;
            }

            // Only the current contrast's columns give lines, one per condition; the table also
            // holds the same keys for every other contrast.
            ColumnVM[] contrastColumns = _pjTable.AllColumns.Where(c => c.ColumnID.ContrastIndex == _pjTable.CurrentContrastIndex).ToArray();
            // Each mode's columns are ordered by ColumnOrderIndex; a column's position later sets
            // its line's index and color.
            ColumnVM[] signalColumns = contrastColumns.Where(c => ColumnKeys_Analysis.Group_Avg.IsGroupAvgColumn(c.ColumnID.ColumnKey)).OrderBy(c => c.ColumnOrderIndex).ToArray();
            ColumnVM[] normalizedColumns = contrastColumns.Where(c => ColumnKeys_Analysis.Group_Normalized.IsNormalizedColumn(c.ColumnID.ColumnKey)).OrderBy(c => c.ColumnOrderIndex).ToArray();
            ColumnVM[] splicingIndexColumns = contrastColumns.Where(c => "splice_index_as" == c.ColumnID.ColumnKey).OrderBy(c => c.ColumnOrderIndex).ToArray();

            HasNormalized = normalizedColumns.Length > 0;
            HasSplicingIndex = splicingIndexColumns.Length > 0;

            OnPropertyChanged(nameof(HasNormalized), nameof(HasSplicingIndex));

            // Falls back to Signal when the chosen mode has no columns, without scheduling another
            // update because this call is the update.
            if ((DisplayMode == LineDisplayMode.Normalized && !HasNormalized) || (DisplayMode == LineDisplayMode.SplicingIndex && !HasSplicingIndex))
            {
                SetDisplayMode(LineDisplayMode.Signal, false);
            }

            // With no transcript cluster ID there are no lines and a prompt replaces the graph.
            string ID = _pjTable.TCID;
            List<LineData> lines;
            string message;
            if (string.IsNullOrEmpty(ID))
            {
                lines = new List<LineData>(0);
                message = "Select a gene from table to view.";
            }
            else
            {
                // Lines
                ColumnVM[] columns;
                if (DisplayMode == LineDisplayMode.SplicingIndex)
                {
                    columns = splicingIndexColumns;
                }
                else if (DisplayMode == LineDisplayMode.Normalized)
                {
                    columns = normalizedColumns;
                }
                else
                {
                    columns = signalColumns;
                }
                lines = new List<LineData>(columns.Length);

                // Only rows whose ID starts with "PSR", ignoring case, become points.
                RowVM[] rows = _pjTable.Collection.Where(p => p.ID.StartsWith("PSR", StringComparison.OrdinalIgnoreCase)).ToArray();
                SplicingStructure structure = _structureReader.GetStructure(Utils.GetTrimmedID(ID));
                // With no structure, the rows keep collection order; with one, rows whose trimmed
                // ID has no matching PSR in the structure are dropped.
                if (structure != null)
                {
                    List<Tuple<RowVM, GenomicPosition>> tuples = new List<Tuple<RowVM, GenomicPosition>>();
                    foreach (RowVM row in rows)
                    {
                        string psrID = Utils.GetTrimmedID(row.ID);
                        Psr psr = structure.PC.Psrs.FirstOrDefault(p => p.ID == psrID);
                        if (psr == null)
                        {
                            continue;
                        }

                        tuples.Add(new Tuple<RowVM, GenomicPosition>(row, psr.Position));
                    }
                    // The reverse strand sorts positions descending and any other ascending, so the
                    // point index follows the transcript direction and not the table order.
                    if (structure.PC.Strand == Strand.Reverse)
                    {
                        rows = tuples.OrderByDescending(t => t.Item2).Select(t => t.Item1).ToArray();
                    }
                    else
                    {
                        rows = tuples.OrderBy(t => t.Item2).Select(t => t.Item1).ToArray();
                    }
                }

                for (int i = 0; i < columns.Length; i++)
                {
                    ColumnVM column = columns[i];
                    IValueRetriever<float> valueRetriever = column.GetFloatValueRetriever();
                    // Line i takes color index i blended to half alpha, so colors follow the
                    // column order.
                    LineData line = new LineData(column.ColumnName, i, rows.Length, ResourceUtils.ToBrush(ResourceUtils.GetAlphaBlendedColor(ResourceUtils.IndexToColor2(i), 0.5)));
                    for (int j = 0; j < rows.Length; j++)
                    {
                        RowVM row = rows[j];
                        float value;
                        // A missing value is plotted as 0 rather than NaN, so the auto-scale NaN
                        // skip does not apply to it.
                        if (!valueRetriever.TryGetValue(row, out value))
                        {
                            value = 0;
                        }
                        LineDataPoint dataPoint = new LineDataPoint(row, value, line, j);
                        line.DataPoints[j] = dataPoint;
                    }
                    lines.Add(line);
                }

                // No columns is reported before no rows; a null message means there is data to
                // show.
                if (lines.Count == 0)
                {
                    message = "There are no data available to view.";
                }
                else if (rows.Length == 0)
                {
                    message = "There are no PSRs passing the current filter criteria.";
                }
                else
                {
                    message = null;
                }
            }

            Message = message;
            Lines = lines;

            // The base runs after Lines and Message are set, so it works from the new data.
            base.Initialize();
        }

        /// <summary>
        /// Handlers are removed from both tables and from the gene table's stored accessor, and
        /// each reference is cleared before the base disposal.
        /// </summary>
        protected override void OnDispose()
        {
            if (_pjTable != null)
            {
                _pjTable.CurrentColumnsChanged -= _pjTable_CurrentColumnsChanged;
                _pjTable.CurrentContrastChanged -= _pjTable_CurrentContrastChanged;
                _pjTable.TableAccessor.ColumnsChanged -= _pjTableAccessor_ColumnsChanged;
                _pjTable = null;
            }

            if (_tcTable != null)
            {
                _tcTable.Collection.SelectionChanged -= _tcTable_SelectionChanged;
                _tcTable.CurrentColumnsChanged -= _tcTable_CurrentColumnsChanged;
                _tcTable = null;
            }

            if (_tableAccessor != null)
            {
                _tableAccessor.ColumnsChanged -= _tableAccessor_ColumnsChanged;
                _tableAccessor = null;
            }

            base.OnDispose();
        }

        #endregion
    }
}
