/*
 * View model for a hierarchical clustering heat map tab that clusters the rows of the gene table
 * (the base Table) against every row of the sample table. ResetData checks the row counts, sets
 * Message and CanLoad, and starts clustering at once for small sets. PerformClustering builds the
 * result through GetData inside TaskHelper.RunWithCancellableThread, and UpdateData applies it
 * once the run ends. Events from the sample table rebuild the column choices, reinitialize the
 * plot or trigger a redraw. Clicks on cells, headers and dendrogram links become selections in
 * both tables, and LabelBy, ColorBy, ColorScale and ShowClusterNumber are read from Settings in
 * the constructor and written back in OnSave.
 */
namespace TACViewerLibrary.Graph.ClusteringPlot
{
    #region using directives

    using System;
    using System.Collections.Generic;
    using System.Collections.Specialized;
    using System.Linq;
    using System.Threading;
    using System.Windows;
    using System.Windows.Media;

    using TACLibrary;
    using TACLibrary.SampleData;
    using TACLibrary.Table;
    using TACResources;
    using TACResources.ColorBy;
    using TACResources.ColorScale;
    using TACResources.Graph;
    using TACResources.Table;

    using Utils = TACLibrary.Utils;
    #endregion

    public class ClusteringPlotVM : GraphTabVM
    {
        #region ClusterPercentage

        /// <summary>
        /// Fraction of the clustered rows to display; 1.0 shows all of them, and UpdateData resets
        /// it to 1.0 after every successful clustering.
        /// </summary>
        private double _percentageToShow = 1.0;
        /// <summary>
        /// Lower bound for PercentageToShow; UpdateData replaces it with 2.0 / Data.RowCount, so at
        /// least two rows always stay visible.
        /// </summary>
        private double _minPercentageToShow = 0.01;
        /// <summary>
        /// Small and large step sizes for adjusting PercentageToShow, exposed through SmallChange
        /// and LargeChange.
        /// </summary>
        private double _smallChange = 0.005;
        private double _largeChange = 0.05;
        /// <summary>
        /// Starts as true and is then overridden by the saved setting at the end of the
        /// constructor, with this value as the default.
        /// </summary>
        private bool _showClusterNumber = true;

        #endregion

        #region fields

        /// <summary>
        /// Captions for the value, column and row entries of the mouse-over list; protected so
        /// derived classes can rename them.
        /// </summary>
        protected string ValueLabelName = "Signal";
        protected string ColumnLabelName = "Sample";
        protected string RowLabelName = "ID";

        /// <summary>
        /// Above this gene row count ResetData sets CanLoad to false, so clustering cannot start at
        /// all.
        /// </summary>
        private const int MaxRowsToCluster = 5000;
        /// <summary>
        /// Above this count ResetData shows a warning but still allows clustering; one fifth of it
        /// (300, by integer division) is the limit for automatic clustering and for showing the
        /// progress dialog.
        /// </summary>
        private const int RecommendedMaxRowsToCluster = 1500;

        /// <summary>
        /// Kept only to read FirstTimeOpen and FactorColumnKeys when picking the default ColorBy
        /// column.
        /// </summary>
        private readonly TACLibrary.TACResult _tacResult;

        #endregion

        #region constructor

        /// <summary>
        /// The gene table is passed to the base class as the main Table, and the color picker works
        /// on the sample table. Order matters here: UpdateSampleColumnCollection must run before
        /// the saved LabelBy and ColorBy are looked up, because both are resolved against
        /// SampleColumnCollection. SampleRows is still null at this point, so the LabelBy and
        /// ColorBy setters yield null labels and colors until Initialize fills SampleRows.
        /// </summary>
        public ClusteringPlotVM(TACLibrary.TACResult tacResult, TableVM geneTable, TableVM sampleTable,
            TACLibrary.Config.ViewerSetting settings, string title = "Hierarchical Clustering")
            : base(title, geneTable, null, null, null,
                new ColorPickerVM(sampleTable), settings, null)
        {
            {
                _tacResult = tacResult;
                // Sample value source handed to HierarchicalClusteringData in GetData; it can only
                // be assigned here because the field is readonly.
                _sampleReader = tacResult.SampleReader;

                // color scale default colors: Red to White to Blue
                ColorScale = new FloatColorScaleVM(Colors.Red, Colors.White, Colors.Blue, 0.5f, autoMinMax: false,
                    hasOptions: true, hasAutoMinMax: true,
                    addMidThresholds: false);
                // Restores the string written by ColorScale.GetSettingString in OnSave.
                ColorScale.ApplySettings(Settings.Get<string>("ClusterPlot_ColorScale"));

                // PerformClusterCommand starts a clustering run; RefreshCommand only recomputes
                // labels and colors from the current columns.
                PerformClusterCommand = new GenericCommand(PerformClustering);
                RefreshCommand = new GenericCommand(RefreshAttributes);

                // the gene symbol column
                if (geneTable.TableAccessor.HasColumn(new ColumnIdentifier("GeneSymbol")))
                    GeneSymbolColumn = geneTable.TableAccessor.GetColumn<string>(new ColumnIdentifier("GeneSymbol"));

                _sampleTable = sampleTable;
                // All three subscriptions are removed again in OnDispose.
                _sampleTable.CurrentColumnsChanged += _sampleTable_CurrentColumnsChanged;
                _sampleTable.Collection.CollectionChanged += _sampleTable_CollectionChanged;
                _sampleTable.Collection.SelectionChanged += _sampleTable_SelectionChanged;
                // ColorBy and LabelBy are still null here, so this call only fills the column list
                // and restores nothing.
                UpdateSampleColumnCollection();

                // ReSharper disable once VirtualMemberCallInConstructor
                string labelBy = Settings.Get<string>("ClusterPlot_LabelBy");
                // The saved value is a column ID; if no character column has that ID,
                // FirstOrDefault returns null and the fallback below applies.
                if (!string.IsNullOrEmpty(labelBy))
                    LabelBy = SampleColumnCollection.FirstOrDefault(c => c.ColumnID.ID == labelBy);
            }
            // Falls back to the first entry of the sorted list, which is a visible column whenever
            // any column is visible.
            if (LabelBy == null && SampleColumnCollection.Count > 0)
            {
                LabelBy = SampleColumnCollection[0];
            }
            // On the first opening of a result that has factor columns, ColorBy defaults to the
            // column of the first factor key and the saved setting is ignored; on later openings
            // the saved setting is used.
            if (_tacResult.FirstTimeOpen && _tacResult.FactorColumnKeys.Length > 0)
            {
                ColorBy = SampleColumnCollection.FirstOrDefault(c => c.ColumnID.ColumnKey == _tacResult.FactorColumnKeys[0]);
            }
            else
            {
                // ReSharper disable once VirtualMemberCallInConstructor
                string colorBy = Settings.Get<string>("ClusterPlot_ColorBy");
                if (!string.IsNullOrEmpty(colorBy))
                    ColorBy = SampleColumnCollection.FirstOrDefault(c => c.ColumnID.ID == colorBy);
            }
            // Same fallback as for LabelBy when neither the factor column nor the saved ID
            // matched.
            if (ColorBy == null && SampleColumnCollection.Count > 0)
            {
                ColorBy = SampleColumnCollection[0];
            }

            _showClusterNumber = Settings.Get<bool>("ClusterPlot_ShowClusterNumber", _showClusterNumber);
        }

        /// <summary>
        /// Bound to RefreshCommand; it rereads the LabelBy and ColorBy values for the current
        /// SampleRows without clustering again.
        /// </summary>
        private void RefreshAttributes()
        {
            UpdateColumnLabels();
            UpdateColorBy();
        }

        #endregion

        /// <summary>
        /// Clears both tables, because a cell selection always spans a gene row and a sample row.
        /// </summary>
        protected override void OnClearSelection()
        {
            Table?.Collection.ClearSelection();
            SampleTable?.Collection.ClearSelection();
        }

        #region event handlers

        /// <summary>
        /// A change of sample selection only needs a redraw, so RefreshFlag is bumped instead of
        /// reclustering.
        /// </summary>
        private void _sampleTable_SelectionChanged(object sender, EventArgs e)
        {
            RefreshFlag++;
        }

        /// <summary>
        /// Any change to the sample rows runs a full Initialize, which takes a new SampleRows
        /// snapshot and discards the current clustering result through ResetData.
        /// </summary>
        private void _sampleTable_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            Initialize();
        }

        private void _sampleTable_CurrentColumnsChanged(object sender, EventArgs e)
        {
            UpdateSampleColumnCollection();
        }
        /// <summary>
        /// Rebuilds the list of character sample columns offered for LabelBy and ColorBy. The
        /// second OrderBy is a stable sort on !IsVisible, so visible columns (false) come first,
        /// and within each group the ColumnOrderIndex order from the first sort is kept.
        /// </summary>
        private void UpdateSampleColumnCollection()
        {
            // The IDs are captured before the list is replaced so that the selections can be
            // matched by ID in the new list; if a column no longer exists, the matching property
            // becomes null.
            string lastColorBy = ColorBy?.ColumnID.ID;
            string lastLabelBy = LabelBy?.ColumnID.ID;
            SampleColumnCollection =
                    _sampleTable.AllColumns.Where(c => c.ValueType == TableValueType.Character)
                    .OrderBy(c => c.ColumnOrderIndex)   // show order columns before others
                    .OrderBy(c => !c.IsVisible)         // columns showing in table before deleted columns
                    .ToList();
            // Only selections that were set before are restored; a null one stays null and the
            // constructor fallback does not run again here.
            if (lastColorBy != null)
            {
                ColorBy = SampleColumnCollection.FirstOrDefault(c => c.ColumnID.ID == lastColorBy);
            }
            if (lastLabelBy != null)
            {
                LabelBy = SampleColumnCollection.FirstOrDefault(c => c.ColumnID.ID == lastLabelBy);
            }
        }
        #endregion

        /// <summary>
        /// The base is initialized first, then SampleRows is snapshotted, because ResetData and the
        /// label and color updates all read SampleRows. The cast requires the sample collection to
        /// be a List&lt;RowVM&gt; at runtime, otherwise it throws InvalidCastException.
        /// </summary>
        public override void Initialize()
        {
            base.Initialize();
            SampleRows = ((List<RowVM>)_sampleTable.Collection).ToArray();
            ResetData();
            UpdateColumnLabels();
            UpdateColorBy();
        }

        #region click to select row/col (child class could override this method)

        /// <summary>
        /// clicked heatMap at given row and col indexes
        /// </summary>
        /// <param name="rowIndex">the row number of the row clicked (negative value if nothing clicked)</param>
        /// <param name="colIndex">the column number of the column index (negative value if nothing clicked)</param>
        public virtual void OnItemClicked(int rowIndex, int colIndex)
        {
            // A negative index means the click missed that axis; the mix of the two indexes picks
            // cell, row header or column header handling.
            if (Data == null || Table == null || SampleTable == null) return;
            if (rowIndex >= 0)  // row index >=0 is valid
            {
                if (colIndex >= 0)  // col index >= 0 is valid
                {
                    // Data resolves the clicked heat map position to a gene row and a sample row;
                    // if either is null nothing is selected and the method falls through without
                    // action.
                    RowVM row = Data.GetRow(rowIndex);
                    RowVM col = Data.GetCol(colIndex);
                    if (row != null && col != null)
                    {
                        // With Ctrl or Shift, a cell whose row and column are both selected is
                        // removed from both selections; in every other case both are added, even
                        // if only one of them was selected before.
                        if (ResourceUtils.IsControlPressed || ResourceUtils.IsShiftPressed)
                        {
                            // ctrl or shift clicked
                            if (row.IsSelected && col.IsSelected)
                            {
                                // deselect row and col
                                List<RowVM> rows = Table.Collection.SelectedRows.ToList();
                                List<RowVM> cols = SampleTable.Collection.SelectedRows.ToList();
                                rows.Remove(row);
                                cols.Remove(col);
                                Table.Collection.Select(rows);
                                SampleTable.Collection.Select(cols);
                            }
                            else
                            {
                                // select row and col
                                List<RowVM> rows = Table.Collection.SelectedRows.ToList();
                                List<RowVM> cols = SampleTable.Collection.SelectedRows.ToList();
                                rows.Add(row);
                                cols.Add(col);
                                // The sets drop the duplicate that appears when the row or the
                                // column was already part of the selection.
                                HashSet<RowVM> setRows = new HashSet<RowVM>();
                                HashSet<RowVM> setCols = new HashSet<RowVM>();
                                foreach (RowVM r in rows)
                                {
                                    setRows.Add(r);
                                }
                                foreach (RowVM c in cols)
                                {
                                    setCols.Add(c);
                                }
                                Table.Collection.Select(setRows);
                                SampleTable.Collection.Select(setCols);
                            }
                        }
                        else
                        {
                            // apply single selection
                            Table.Collection.Select(row);
                            SampleTable.Collection.Select(col);
                            Table.ScrollToSelection();
                            SampleTable.ScrollToSelection();
                        }
                        return;
                    }
                }
                else
                {
                    // only row clicked
                    SelectRowInTable(Data.GetRow(rowIndex), Table);
                    SampleTable.Collection.ClearSelection();
                    return;
                }
            }
            else if (colIndex >= 0) // only column index >= 0 valid
            {
                // only col clicked
                SelectRowInTable(Data.GetCol(colIndex), SampleTable);
                Table.Collection.ClearSelection();
            }
        }

        #endregion

        /// <summary>
        /// With Ctrl or Shift the row is toggled within the existing selection and only
        /// RowToScrollTo is set. Without them the row becomes the only selection; if it already is,
        /// the selection is left as is and the table only scrolls.
        /// </summary>
        protected static void SelectRowInTable(RowVM row, TableVM table)
        {
            if (row == null) return;
            if (ResourceUtils.IsControlPressed || ResourceUtils.IsShiftPressed)
            {
                HashSet<RowVM> rows = new HashSet<RowVM>();
                foreach (RowVM selectedRow in table.Collection.SelectedRows)
                {
                    rows.Add(selectedRow);
                }

                if (row.IsSelected)
                {
                    rows.Remove(row);
                }
                else
                {
                    rows.Add(row);
                }

                table.Collection.Select(rows);
                table.RowToScrollTo = row;
            }
            else
            {
                if (row.IsSelected && table.Collection.SelectionCount == 1)
                {
                    table.ScrollToSelection();
                }
                else
                {
                    table.Collection.Select(row);
                    table.ScrollToSelection();
                }
            }
        }

        #region table collection

        /// <summary>
        /// Sorting keeps the same set of rows, so the clustering result stays valid; any other
        /// change resets it.
        /// </summary>
        protected override void OnTableCollectionChanged(bool sortOnly)
        {
            if (!sortOnly)
                ResetData();
        }

        #endregion

        #region reset data

        /// <summary>
        /// Discards the current result and decides, from the gene row count, whether clustering may
        /// run. For example, 250 rows clusters at once; 1200 allows it silently on command; 2000
        /// allows it with a warning; 6000 blocks it.
        /// </summary>
        protected virtual void ResetData()
        {
            Data = null;
            int rowCount = Table.Collection.Count;
            // Clustering needs at least two samples and two gene rows; SampleRows is null before
            // the first Initialize.
            if (SampleRows == null || SampleRows.Length < 2 || rowCount < 2)
            {
                Message = "Hierarchical clustering requires at least two data points.";
                CanLoad = false;
            }
            else if (rowCount > MaxRowsToCluster)
            {
                Message = "Too much data to cluster. Apply a stricter filter to reduce the number of rows (below "
                    + MaxRowsToCluster + ").";
                CanLoad = false;
            }
            else if (rowCount > RecommendedMaxRowsToCluster)
            {
                Message = "This might take a long time to perform hierarchical clustering.";
                CanLoad = true;
            }
            else
            {
                Message = null;
                CanLoad = true;
            }

            // cluster automatically if this is a small set of data
            if (rowCount <= RecommendedMaxRowsToCluster / 5)
            {
                PerformClustering();
            }
        }

        #endregion

        #region clustering

        /// <summary>
        /// Builds the clustering from the sample reader, the SampleRows snapshot and the current
        /// gene rows; it is called inside the work delegate passed to
        /// TaskHelper.RunWithCancellableThread. Derived classes can override it to supply other
        /// data.
        /// </summary>
        protected virtual HierarchicalClusteringData GetData()
        {
            return new HierarchicalClusteringData(_sampleReader, SampleRows, Table.Collection.ToArray());
        }

        private void PerformClustering()
        {
            // The same limits as ResetData, plus CanLoad; CanLoad is false after a successful run,
            // so the command cannot recluster the same rows until ResetData runs again.
            if (!CanLoad || SampleRows == null || SampleRows.Length < 2 || Table.Collection.Count < 2)
                return;

            //show progress dialog if clustering large set of data
            bool showProgress = Table.Collection.Count > RecommendedMaxRowsToCluster / 5;

            // A new source is used for each run and kept in a field so that OnDispose can cancel a
            // run that is still going.
            _cancellationSource = new CancellationTokenSource();
            // Forwards a cancel request from the dialog to the token source; the handler is
            // subscribed before BeginProcess and removed in the completion callback.
            Action cancelledAction = () =>
            {
                if (DialogService.Instance.IsCancelling && _cancellationSource != null)
                    _cancellationSource.Cancel();
            };

            DialogService.Instance.IsCancellable = true;
            DialogService.Instance.IsCancelling = false;
            DialogService.Instance.IsCancellingChanged += cancelledAction;
            DialogService.Instance.Message = "Performing Hierarchical Clustering";
            DialogService.Instance.BeginProcess(true);

            // The work delegate only assigns Data; the second delegate receives the exception from
            // the work, if any, and passes it to UpdateData.
            TaskHelper.RunWithCancellableThread(() =>
            {
                Data = GetData();
            },
            (ex) =>
            {
                // finish on UI thread
                bool cancelled = DialogService.Instance.IsCancelling;
                DialogService.Instance.IsCancellingChanged -= cancelledAction;
                DialogService.Instance.IsCancellable = false;
                DialogService.Instance.IsCancelling = false;
                DialogService.Instance.Message = null;
                DialogService.Instance.EndProcess(true);

                UpdateData(ex, cancelled);

                // The source is disposed only after UpdateData, and the field is cleared so that
                // OnDispose does not cancel a finished run.
                if (_cancellationSource != null)
                {
                    _cancellationSource.Dispose();
                    _cancellationSource = null;
                }
            }, _cancellationSource, showProgress);
        }

        /// <summary>
        /// Applies the outcome of a run. After disposal nothing is touched. A cancelled run goes
        /// back through ResetData, so Message and CanLoad match the current row count again. An
        /// error clears Data and shows the exception text as Message.
        /// </summary>
        private void UpdateData(Exception ex, bool cancelled)
        {
            try
            {
                if (Disposed)
                    return;
                if (cancelled)
                {
                    ResetData();
                    RefreshFlag++;
                }
                else if (ex == null)
                {
                    // The auto range of the color scale follows the data extremes, each rounded by
                    // RoundToNiceNumber, with the extra true argument used for the maximum.
                    float minFeasible = FloatColorScaleVM.RoundToNiceNumber(Data.Min);
                    float maxFeasible = FloatColorScaleVM.RoundToNiceNumber(Data.Max, true);
                    ColorScale.UpdateAutoMinAndMax(minFeasible, maxFeasible);

                    PercentageToShow = 1.0;
                    // For example, with 400 clustered rows the minimum becomes 2.0 / 400 = 0.005.
                    MinPercentageToShow = 2.0 / Data.RowCount;

                    Message = null;
                    CanLoad = false;    // can not reload the same dataset
                    RefreshFlag++;
                }
                else
                {
                    Data = null;
                    Message = ex.Message;
                    RefreshFlag++;
                }
            }
            catch { }
        }

        #endregion

        #region data filter

        /// <summary>
        /// actual data used for plotting
        /// </summary>
        public HierarchicalClusteringData Data
        {
            get { return _data; }
            // HasData is derived from Data, so both change notifications are raised together.
            private set
            {
                _data = value;
                OnPropertyChanged(nameof(Data), nameof(HasData));
            }
        }
        #endregion

        private HierarchicalClusteringData _data;

        public bool HasData { get { return Data != null; } }

        /// <summary>
        /// command to perform clustering
        /// </summary>
        public GenericCommand PerformClusterCommand { get; private set; }
        /// <summary>
        /// Rereads labels and colors without clustering again; see RefreshAttributes.
        /// </summary>
        public GenericCommand RefreshCommand { get; private set; }

        #region message and progress

        /// <summary>
        /// Message displayed above heat map during loading data / clustering
        /// </summary>
        public string Message
        {
            get { return _message; }
            protected set { SetField(ref _message, value); }
        }

        private string _message;

        /// <summary>
        /// True when the current row counts allow clustering and no result has been applied for
        /// them yet.
        /// </summary>
        public bool CanLoad
        {
            get { return _canLoad; }
            protected set { SetField(ref _canLoad, value); }
        }

        private bool _canLoad;

        #endregion

        #region data source

        private readonly SampleDataReader _sampleReader;

        #endregion

        public FloatColorScaleVM ColorScale { get; private set; }

        /// <summary>
        /// The setter ignores unchanged values so bindings see no redundant notifications; the
        /// three properties below follow the same pattern.
        /// </summary>
        public double PercentageToShow
        {
            get { return _percentageToShow; }
            set
            {
                if (_percentageToShow == value)
                    return;

                _percentageToShow = value;
                OnPropertyChanged(nameof(PercentageToShow));
            }
        }

        public double MinPercentageToShow
        {
            get { return _minPercentageToShow; }
            set
            {
                if (_minPercentageToShow == value)
                    return;

                _minPercentageToShow = value;
                OnPropertyChanged(nameof(MinPercentageToShow));
            }
        }

        public double SmallChange
        {
            get { return _smallChange; }
            set
            {
                if (_smallChange == value)
                    return;

                _smallChange = value;
                OnPropertyChanged(nameof(SmallChange));
            }
        }

        public double LargeChange
        {
            get { return _largeChange; }
            set
            {
                if (_largeChange == value)
                    return;

                _largeChange = value;
                OnPropertyChanged(nameof(LargeChange));
            }
        }
        /// <summary>
        /// Saved in OnSave and restored at the end of the constructor.
        /// </summary>
        public bool ShowClusterNumber
        {
            get { return _showClusterNumber; }
            set { SetField(ref _showClusterNumber, value); }
        }

        #region column labels (of heat map)
        /// <summary>
        /// Null when the gene table has no GeneSymbol column; only used to add a "Gene" line to the
        /// mouse-over info.
        /// </summary>
        public ITableColumn<string> GeneSymbolColumn { get; private set; }

        // labels for columns (if sample data available)
        public string[] ColumnLabels
        {
            get { return _columnLabels; }
            private set
            {
                _columnLabels = value;
                OnPropertyChanged(nameof(ColumnLabels));
            }
        }
        private TACResources.Table.ColumnVM _labelBy;
        /// <summary>
        /// The setter has no equality check and always recomputes ColumnLabels, even when it gets
        /// the same column.
        /// </summary>
        public TACResources.Table.ColumnVM LabelBy
        {
            get { return _labelBy; }
            set
            {
                _labelBy = value;
                OnPropertyChanged(nameof(LabelBy));
                UpdateColumnLabels();
            }
        }
        private string[] _columnLabels;
        private ColumnVM _colorBy;
        /// <summary>
        /// The columns to color samples by (displayed row of colors <see cref="ColorBy" />)
        /// </summary>
        public TACResources.Table.ColumnVM ColorBy
        {
            // Like LabelBy, every set recomputes the values, the legend and the brushes.
            get { return _colorBy; }
            set
            {
                _colorBy = value;
                OnPropertyChanged(nameof(ColorBy));
                UpdateColorBy();
            }
        }
        /// <summary>
        /// Character columns of the sample table only; the list is replaced as a whole by
        /// UpdateSampleColumnCollection.
        /// </summary>
        public List<TACResources.Table.ColumnVM> SampleColumnCollection { get {return _sampleColumnCollection; } private set { _sampleColumnCollection = value; OnPropertyChanged(nameof(SampleColumnCollection)); } }
        private List<ColumnVM> _sampleColumnCollection;
        public string[] ColorByValues { get { return _colorByValues; } private set { _colorByValues = value;OnPropertyChanged(nameof(ColorByValues)); } }
        private string[] _colorByValues;

        public Brush[] ColorByBrushes { get { return _colorByBrushes; } private set { _colorByBrushes = value;OnPropertyChanged(nameof(ColorByBrushes)); } }
        private Brush[] _colorByBrushes;
        public ColorByStringLegendVM ColorByLegend { get { return _colorByLegend; } private set { _colorByLegend = value; OnPropertyChanged(nameof(ColorByLegend)); } }
        private ColorByStringLegendVM _colorByLegend;

        /// <summary>
        /// update displayed result of <see cref="ColorBy" />
        /// </summary>
        private void UpdateColorBy()
        {
            // ColorByBrushes[i] and ColorByValues[i] both belong to SampleRows[i]; each brush
            // comes from the legend built over the same values, so equal values share a brush.
            ColorByValues = GetColumnValues(ColorBy);
            if (ColorByValues != null)
            {
                // The legend title is the column name, or an empty string when ColorBy is null.
                ColorByLegend = new ColorByStringLegendVM($"{ColorBy?.ColumnName}", ColorByValues);
                Brush[] brushes = new Brush[ColorByValues.Length];
                for (int i = 0; i < brushes.Length; i++)
                {
                    brushes[i] = ColorByLegend.GetBrush(ColorByValues[i]);
                }
                ColorByBrushes = brushes;
            }
            else
            {
                ColorByBrushes = null;
                ColorByLegend = null;
            }
        }

        /// <summary>
        /// update displayed result of <see cref="LabelBy"/>
        /// </summary>
        private void UpdateColumnLabels()
        {
            // Null while no LabelBy column is chosen or SampleRows is empty.
            ColumnLabels = GetColumnValues(LabelBy);
        }

        /// <summary>
        /// get the displayed values of given column (or null if not available)
        /// </summary>
        /// <param name="col"></param>
        /// <returns></returns>
        private string[] GetColumnValues(ColumnVM col)
        {
            string[] values = null;
            if (SampleRows != null && SampleRows.Length > 0 && col != null)
            {
                values = new string[SampleRows.Length];
                IValueRetriever<string> vals = col.GetStringValueRetriever();
                for (int i = 0; i < SampleRows.Length; i++)
                {
                    string value;
                    vals.TryGetValue(SampleRows[i], out value);
                    values[i] = value;
                }
            }
            return values;
        }

        #endregion

        #region selection of samples

        public TableVM SampleTable { get { return _sampleTable; } }
        private TableVM _sampleTable;

        /// <summary>
        /// all rows in sample table
        /// </summary>
        public RowVM[] SampleRows { get { return _sampleRows; } private set { _sampleRows = value;OnPropertyChanged(nameof(SampleRows)); } }
        private RowVM[] _sampleRows;
        #endregion

        #region range overrides

        /// <summary>
        /// This plot has no X/Y axis columns or ranges, so every range and column option of the
        /// base graph is turned off.
        /// </summary>
        public override bool HasRangeX { get { return false; } }
        public override bool HasRangeY { get { return false; } }
        public override bool HasColX { get { return false; } }
        public override bool HasColY { get { return false; } }
        public override bool IsColXNumeric { get { return false; } }
        public override bool IsColYNumeric { get { return false; } }
        #endregion

        #region user operations on cluster

        /// <summary>
        /// swap the displayed order of the two child nodes of given cluster
        /// (<see cref="ClusterLinkage.Node1"/> and <see cref="ClusterLinkage.Node2"/>)
        /// </summary>
        /// <param name="cluster"></param>
        public void SwapRowCluster(ClusterLinkage cluster)
        {
            // Nothing can be swapped before a clustering result exists.
            if (Data == null) return;
            OnSwapCluster(cluster, Data.RowLinkageInfos, Data.RowLeaves);
        }

        /// <summary>
        /// swap the displayed order of the two child nodes of given cluster
        /// (<see cref="ClusterLinkage.Node1"/> and <see cref="ClusterLinkage.Node2"/>)
        /// </summary>
        /// <param name="cluster"></param>
        public void SwapColCluster(ClusterLinkage cluster)
        {
            if (Data == null) return;
            OnSwapCluster(cluster, Data.ColLinkageInfos, Data.ColLeaves);
        }

        /// <summary>
        /// Swaps the display order of the two child subtrees of a linkage. The cluster must be the
        /// very instance stored at its LinkageIndex in the given collection. The leaves of both
        /// children are written back as one consecutive run, starting at the lower first position.
        /// Example: Node1 leaves at positions 4 and 5 and Node2 leaves at 6, 7 and 8 become Node2
        /// at 4, 5 and 6 and Node1 at 7 and 8, with leaves[4..8] updated to match.
        /// </summary>
        private void OnSwapCluster(ClusterLinkage cluster, ClusterLinkage[] clusterCollection, int[] leaves)
        {
            if (clusterCollection == null || leaves == null || cluster == null
                || cluster.LinkageIndex >= clusterCollection.Length || cluster != clusterCollection[cluster.LinkageIndex])
                return;

            // get leaf indexes
            var leaf1 = cluster.Node1.GetLeaves().OrderBy(n => n.NodeIndex);
            var leaf2 = cluster.Node2.GetLeaves().OrderBy(n => n.NodeIndex);
            var leaves1 = leaf1.ToArray();
            var leaves2 = leaf2.ToArray();
            if (leaves1.Length == 0 || leaves2.Length == 0)
                return;

            // always order so that the node with smaller index goes first
            if (leaves2[0].NodeIndex < leaves1[0].NodeIndex)
            {
                // swap node1 and node2
                var temp = leaves2;
                leaves2 = leaves1;
                leaves1 = temp;
            }

            // re-order all leave nodes (increment node index by 1)
            int index = leaves1[0].NodeIndex;
            for (int i = 0; i < leaves2.Length; i++)
            {
                ClusterLeave node = leaves2[i];
                node.NodeIndex = index;
                leaves[index] = node.NodeNumber;
                index++;
            }
            for (int i = 0; i < leaves1.Length; i++)
            {
                ClusterLeave node = leaves1[i];
                node.NodeIndex = index;
                leaves[index] = node.NodeNumber;
                index++;
            }

            // update cluster nodes
            var tempNode = cluster.Node1;
            cluster.Node1 = cluster.Node2;
            cluster.Node2 = tempNode;

            // update all cluster drawings with new index
            foreach (var link in clusterCollection)
            {
                link.Initialize();
            }

            // update UI
            RefreshFlag++;
        }

        /// <summary>
        /// Selects all samples under a column dendrogram link. Each leaf NodeNumber indexes
        /// Data.SampleRows, and the link must be the instance stored at its LinkageIndex.
        /// </summary>
        public void OnColsClusterClicked(ClusterLinkage cluster)
        {
            if (SampleTable == null || cluster == null || Data == null
                || cluster.LinkageIndex >= Data.ColLinkageInfos.Length || cluster != Data.ColLinkageInfos[cluster.LinkageIndex])
                return;

            // get leaf indexes
            var leaves = cluster.GetLeaves().ToArray();

            // get samples to select
            HashSet<RowVM> selectedCols = new HashSet<RowVM>();
            for (int i = 0; i < leaves.Length; i++)
            {
                selectedCols.Add(Data.SampleRows[leaves[i].NodeNumber]);
            }
            SelectClusterRows(SampleTable, selectedCols);
        }

        /// <summary>
        /// Applies a dendrogram click to a table. With Ctrl or Shift, the cluster is removed if all
        /// of it is selected, otherwise it is added to the selection; in that case the passed set
        /// is extended with the current selection. Without modifiers, a second click on the exact
        /// current selection clears it, and any other click replaces the selection.
        /// </summary>
        private static void SelectClusterRows(TableVM table, HashSet<RowVM> rows)
        {
            if (ResourceUtils.IsControlPressed || ResourceUtils.IsShiftPressed)
            {
                if (rows.All(r => r.IsSelected))
                {
                    // deselect col, only if all cols are already selected.
                    HashSet<RowVM> select = new HashSet<RowVM>();
                    foreach (RowVM r in table.Collection.SelectedRows)
                    {
                        select.Add(r);
                    }
                    foreach (RowVM r in rows)
                    {
                        select.Remove(r);
                    }
                    table.Collection.Select(select);
                }
                else
                {
                    // add to current selection
                    foreach (RowVM r in table.Collection.SelectedRows)
                    {
                        rows.Add(r);
                    }
                    table.Collection.Select(rows);
                    table.ScrollToSelection();
                }
            }
            else
            {
                // only if all cols are already selected.
                if (table.Collection.SelectionCount == rows.Count && rows.All(r => r.IsSelected))
                {
                    //deselect rows
                    table.Collection.ClearSelection();
                }
                else
                {
                    table.Collection.Select(rows);
                    table.ScrollToSelection();
                }
            }
        }

        /// <summary>
        /// Row counterpart of OnColsClusterClicked; the leaf NodeNumber indexes Data.Rows and the
        /// result is applied to the gene table.
        /// </summary>
        public void OnRowsClusterClicked(ClusterLinkage cluster)
        {
            if (Table == null || cluster == null || Data == null
                || cluster.LinkageIndex >= Data.RowLinkageInfos.Length || cluster != Data.RowLinkageInfos[cluster.LinkageIndex])
                return;

            // get leaf indexes
            var leaves = cluster.GetLeaves().ToArray();

            // get row ids to select
            HashSet<RowVM> selectedRows = new HashSet<RowVM>();
            for (int i = 0; i < leaves.Length; i++)
            {
                selectedRows.Add(Data.Rows[leaves[i].NodeNumber]);
            }
            SelectClusterRows(Table, selectedRows);
        }
        #endregion

        #region mouse over

        /// <summary>
        /// Hovered heat map position as (row, column). The setter ignores a value equal in both
        /// components to the current one, so MouseOverInfo is rebuilt only when the hovered cell
        /// really changes.
        /// </summary>
        public Tuple<int, int> MouseOverItem
        {
            get { return _mouseOverItem; }
            set
            {
                if (value == null)
                {
                    if (_mouseOverItem == null)
                        return;
                }
                else
                {
                    if (_mouseOverItem != null && _mouseOverItem.Item1 == value.Item1 && _mouseOverItem.Item2 == value.Item2)
                        return;
                }

                _mouseOverItem = value;
                OnPropertyChanged(nameof(MouseOverItem));
                MouseOverInfo = GetMouseOverInfo();
            }
        }
        private List<Tuple<string, string>> _mouseOverInfo;
        private Tuple<int, int> _mouseOverItem;

        /// <summary>
        /// get details about the current mouse over item
        /// </summary>
        /// <returns></returns>
        private List<Tuple<string, string>> GetMouseOverInfo()
        {
            try
            {
                if (MouseOverItem == null || Data == null) return null;
                int row = MouseOverItem.Item1;
                int col = MouseOverItem.Item2;
                if (row < 0 || row >= Data.RowCount || col < 0 || col >= Data.ColCount)
                    return null;
                RowVM rowVM = Data.GetRow(row);
                if (rowVM == null) return null;
                // Column positions in the heat map follow the cluster order, so labels and colors,
                // which are stored in SampleRows order, are read at sampleCol and not at col.
                int sampleCol = Data.ColLeaves[col];    // col index from cluster linkage maybe different from raw cols
                var result = new List<Tuple<string, string>>();
                result.Add(new Tuple<string, string>(ValueLabelName, Utils.RoundDoubleToString(Data.GetValue(row, col))));
                string columnText = SampleRows[sampleCol].ID;
                result.Add(new Tuple<string, string>(ColumnLabelName, columnText));
                result.Add(new Tuple<string, string>(RowLabelName, rowVM.ID));
                string geneSymbol;
                if (GeneSymbolColumn != null && GeneSymbolColumn.TryGetValue(rowVM.RowIndex, out geneSymbol))
                    result.Add(new Tuple<string, string>("Gene", geneSymbol));
                Tuple<string, string> labelInfo = null;
                // Label and color lines are added only when the arrays line up with the clustered
                // columns, and not for the ID column, whose value is already shown as the column
                // text.
                if (LabelBy != null && !LabelBy.IsIDColumn && ColumnLabels != null && ColumnLabels.Length == Data.ColCount)
                {
                    labelInfo = new Tuple<string, string>(LabelBy.ColumnName, ColumnLabels[sampleCol]);
                    result.Add(labelInfo);
                }
                if (ColorBy != null && !ColorBy.IsIDColumn && ColorByValues != null && ColorByValues.Length == Data.ColCount)
                {
                    Tuple<string, string> info = new Tuple<string, string>(ColorBy.ColumnName, ColorByValues[sampleCol]);
                    // The color line is dropped when it names the same column as the label line,
                    // to avoid a duplicate entry.
                    if (labelInfo == null || labelInfo.Item1 != info.Item1)
                        result.Add(info);
                }

                return result;
            }
            catch { return null; }
        }

        public List<Tuple<string, string>> MouseOverInfo
        {
            get { return _mouseOverInfo; }
            private set
            {
                _mouseOverInfo = value;
                OnPropertyChanged(nameof(MouseOverInfo));
            }
        }

        #endregion

        #region view management

        protected override FrameworkElement CreateNewView()
        {
            return new ClusteringPlotView();
        }

        #endregion

        #region save

        /// <summary>
        /// Writes the same keys the constructor reads; the base save runs last.
        /// </summary>
        protected override void OnSave()
        {
            string labelBy = LabelBy?.ColumnID.ID;
            string colorBy = ColorBy?.ColumnID.ID;
            Settings.Set("ClusterPlot_LabelBy", labelBy);
            Settings.Set("ClusterPlot_ColorBy", colorBy);
            Settings.Set("ClusterPlot_ColorScale", ColorScale.GetSettingString());
            Settings.Set("ClusterPlot_ShowClusterNumber", ShowClusterNumber);

            base.OnSave();
        }

        #endregion

        #region graph type

        public override GraphType GraphType { get { return GraphType.ClusteringPlot; } }

        #endregion

        #region clean up

        protected override void OnDispose()
        {
            // Cancels a clustering run that is still going; UpdateData checks Disposed, so a late
            // completion changes nothing.
            if (_cancellationSource != null)
            {
                _cancellationSource.Cancel();
                _cancellationSource.Dispose();
                _cancellationSource = null;
            }
            if (_sampleTable != null)
            {
                _sampleTable.CurrentColumnsChanged -= _sampleTable_CurrentColumnsChanged;
                _sampleTable.Collection.CollectionChanged -= _sampleTable_CollectionChanged;
                _sampleTable.Collection.SelectionChanged -= _sampleTable_SelectionChanged;
                // Clearing the field makes SampleTable null, which the click handlers check before
                // they act.
                _sampleTable = null;
            }
            base.OnDispose();
        }

        #endregion

        /// <summary>
        /// Non-null only while a clustering run is in progress; set in PerformClustering and
        /// cleared in its completion callback or in OnDispose.
        /// </summary>
        private CancellationTokenSource _cancellationSource;
    }
}
