/*
 * Graph tab view model that shows one box-plot bucket per row of the table's current view. Each
 * bucket holds the PercentilesInfoTable summaries for the selected steps. Initialize rebuilds
 * Steps from the table's step names and restores the step selection and label column from viewer
 * settings; OnSave writes them back. Changing the label column, toggling a step, a table
 * collection change or the Refresh command all rebuild Buckets through LoadBuckets, which also
 * clears the cached tooltip. Only the Y axis has a range, auto-scaled from the whiskers of every
 * bucket.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using TACLibrary;
using TACLibrary.Config;
using TACResources;
using TACResources.Graph;
using TACResources.Table;
using Utils = TACLibrary.Utils;


namespace TACViewerLibrary.Graph.BoxPlot
{
    public class SignalBoxPlotVM : GraphTabVM
    {
        private PercentilesInfoTable _percentilesTable;
        /// <summary>
        /// Set while Initialize restores step selection, so each restored step does not trigger its
        /// own bucket rebuild.
        /// </summary>
        private bool _ignoreStepSelectionChanged;
        private PercentileStepVM[] _steps;
        private ColumnVM _labelBy;
        /// <summary>
        /// The info whose tooltip was built last, compared by reference, together with that
        /// tooltip's rows.
        /// </summary>
        private PercentilesInfo _mouseOverInfo;
        private List<Tuple<string, string>> _lastMouseOverToolTipContents;
        private BoxPlotBucketVM[] _buckets;

        public PercentileStepVM[] Steps
        {
            get { return _steps; }
            private set
            {
                _steps = value;
                OnPropertyChanged("Steps");
            }
        }

        /// <summary>
        /// Rebuilt whenever the table's current columns change.
        /// </summary>
        public List<ColumnVM> LabelByColumns { get; private set; }
        public ColumnVM LabelBy
        {
            get { return _labelBy; }
            set
            {
                if (_labelBy == value)
                    return;

                _labelBy = value;
                OnPropertyChanged("LabelBy");

                // Changing the label column rebuilds every bucket, not just the labels.
                LoadBuckets();
            }
        }

        public ICommand RefreshCommand { get; private set; }

        /// <summary>
        /// Only the Y axis has a range; there are no X/Y column pickers and no numeric column axes.
        /// </summary>
        public override bool HasRangeX
        {
            get { return false; }
        }

        public override bool HasRangeY
        {
            get { return true; }
        }

        public override bool HasColX
        {
            get { return false; }
        }

        public override bool HasColY
        {
            get { return false; }
        }

        public override bool IsColXNumeric
        {
            get { return false; }
        }

        public override bool IsColYNumeric
        {
            get { return false; }
        }

        public SignalBoxPlotVM(PercentilesInfoTable percentilesTable, TableVM table, ViewerSetting settings)
            : base("Signal Box Plot", table, null, null, null, null, settings,
            new DefaultGraphOptions
            {
                AutoScale = true,
                NumOfTicksY = 11,
                ShowGridY = true
            })
        {
            GraphTitle = "Signal Box Plot";
            IsGraphValid = true;

            _percentilesTable = percentilesTable;

            // The handler is called once directly, so LabelByColumns is filled before Initialize
            // reads it.
            Table.CurrentColumnsChanged += Table_CurrentColumnsChanged;
            Table_CurrentColumnsChanged(null, null);

            RefreshCommand = new GenericCommand(OnRefresh, null);
        }

        /// <summary>
        /// Repeated calls for the same info return the cached list without rebuilding it. A null
        /// bucket or info clears the cache and returns null. The rows run from Max down to Min,
        /// with the 90th and 10th percentiles named as the whiskers.
        /// </summary>
        public List<Tuple<string, string>> GetToolTipContents(BoxPlotBucketVM bucket, PercentilesInfo info)
        {
            if (bucket == null || info == null)
            {
                _mouseOverInfo = null;
                _lastMouseOverToolTipContents = null;
                return null;
            }

            if (_mouseOverInfo == info)
                return _lastMouseOverToolTipContents;

            _lastMouseOverToolTipContents = new List<Tuple<string, string>>();
            _lastMouseOverToolTipContents.Add(new Tuple<string, string>("ID", bucket.Row.ID));
            // The Label row appears only when it adds something beyond the ID.
            if (!string.IsNullOrEmpty(bucket.Name) && bucket.Name != bucket.Row.ID)
                _lastMouseOverToolTipContents.Add(new Tuple<string, string>("Label", bucket.Name));

            // info.Index is used as a position in Steps to find the step's display name.
            _lastMouseOverToolTipContents.Add(new Tuple<string, string>("Data", Steps[info.Index].DisplayName));
            _lastMouseOverToolTipContents.Add(new Tuple<string, string>("Max", Utils.RoundFloatToString(info.Max)));
            _lastMouseOverToolTipContents.Add(new Tuple<string, string>("99th", Utils.RoundFloatToString(info.Percentile_99)));
            _lastMouseOverToolTipContents.Add(new Tuple<string, string>("90th (upper whisker)", Utils.RoundFloatToString(info.Percentile_90)));
            _lastMouseOverToolTipContents.Add(new Tuple<string, string>("75th", Utils.RoundFloatToString(info.Percentile_75)));
            _lastMouseOverToolTipContents.Add(new Tuple<string, string>("50th", Utils.RoundFloatToString(info.Percentile_50)));
            _lastMouseOverToolTipContents.Add(new Tuple<string, string>("25th", Utils.RoundFloatToString(info.Percentile_25)));
            _lastMouseOverToolTipContents.Add(new Tuple<string, string>("10th (lower whisker)", Utils.RoundFloatToString(info.Percentile_10)));
            _lastMouseOverToolTipContents.Add(new Tuple<string, string>("1st", Utils.RoundFloatToString(info.Percentile_1)));
            _lastMouseOverToolTipContents.Add(new Tuple<string, string>("Min", Utils.RoundFloatToString(info.Min)));

            return _lastMouseOverToolTipContents;
        }

        private void OnRefresh()
        {
            LoadBuckets();
        }

        private void Table_CurrentColumnsChanged(object sender, EventArgs e)
        {
            // Only string and enum columns can label buckets. LINQ's OrderBy is stable, so the
            // second sort puts visible columns first (false sorts before true) and keeps
            // ColumnOrderIndex order within each group.
            LabelByColumns = Table.AllColumns
                .Where(c => c.ValueType == TACLibrary.Table.TableValueType.String || c.ValueType == TACLibrary.Table.TableValueType.Enum)
                .OrderBy(c => c.ColumnOrderIndex)
                .OrderBy(c => !c.IsVisible)
                .ToList();

            OnPropertyChanged("LabelByColumns");
        }

        /// <summary>
        /// Called by each PercentileStepVM when its selection changes. It rebuilds through the
        /// table-changed path, which also runs the base class handling.
        /// </summary>
        private void OnStepSelectionChanged(PercentileStepVM step)
        {
            if (_ignoreStepSelectionChanged)
                return;

            OnTableCollectionChanged(false);
        }

        private void UpdateLabels(BoxPlotBucketVM[] buckets)
        {
            if (buckets == null || buckets.Length == 0)
                return;

            IValueRetriever<string> retriver = null;
            if (LabelBy != null)
                retriver = LabelBy.GetStringValueRetriever(false);
            
            foreach (var bucket in buckets)
            {
                string label;
                // With no label column, or when the row has no value, the label is empty.
                if (retriver == null || !retriver.TryGetValue(bucket.Row, out label))
                    label = string.Empty;
                bucket.Name = label;
            }
        }

        public void OnItemClicked(BoxPlotBucketVM bucket, PercentilesInfo info)
        {
            if (bucket == null || info == null || Table == null)
                return;

            // Selects the clicked bucket's row in the table, honouring modifier keys, and scrolls
            // it into view.
            Table.SelectRowWithModifiers(bucket.Row);
            Table.ScrollToSelection();
        }

        protected virtual void LoadBuckets()
        {
            if (_percentilesTable == null || Table == null || Steps == null)
            {
                Buckets = null;
            }
            else
            {
                // Buckets follow the table's display order, and samples are looked up by each
                // row's RowIndex. The infos array runs parallel to the selected steps: with steps
                // 0 and 2 selected, infos[0] = samples[0] and infos[1] = samples[2].
                var selectedSteps = Steps.Where(s => s.IsSelected).ToArray();

                var buckets = new BoxPlotBucketVM[Table.Collection.Count];
                for (int i = 0; i < Table.Collection.Count; i++)
                {
                    var rowVM = Table.Collection[i];
                    var samples = _percentilesTable.Samples[rowVM.RowIndex];

                    var infos = new PercentilesInfo[selectedSteps.Length];
                    for (int j = 0; j < infos.Length; j++)
                    {
                        var info = samples[selectedSteps[j].Index];
                        // Missing or invalid infos stay null, so every bucket keeps one slot per
                        // selected step.
                        if (info != null && info.IsValid())
                            infos[j] = info;
                    }

                    buckets[i] = new BoxPlotBucketVM(rowVM.ID, rowVM, infos);
                }

                UpdateLabels(buckets);

                Buckets = buckets;
            }
            // Any rebuild invalidates the tooltip cache, because its info reference may no longer
            // be shown.
            _mouseOverInfo = null;
            _lastMouseOverToolTipContents = null;
        }

        public BoxPlotBucketVM[] Buckets
        {
            get { return _buckets; }
            private set
            {
                _buckets = value;
                OnPropertyChanged("Buckets");
            }
        }

        /// <summary>
        /// Replaces the source table and re-runs Initialize, so steps and selection are rebuilt for
        /// the new data.
        /// </summary>
        public void SetData(PercentilesInfoTable table)
        {
            _percentilesTable = table;

            Initialize();
        }

        public override void Initialize()
        {
            if (_percentilesTable != null)
            {
                // New steps start unselected, and their callback is OnStepSelectionChanged.
                var steps = new PercentileStepVM[_percentilesTable.StepNames.Length];
                for (int i = 0; i < _percentilesTable.StepNames.Length; i++)
                    steps[i] = new PercentileStepVM(_percentilesTable.StepNames[i], i, OnStepSelectionChanged);
                Steps = steps;

                var labelBy = Settings.Get<string>("SignalBoxPlot_LabelBy", null);
                if (labelBy != null)
                {
                    // The saved label column is matched by column ID. When that fails, the ID
                    // column is used. The field is set directly, so the LabelBy setter's rebuild
                    // does not run here.
                    _labelBy = LabelByColumns.FirstOrDefault(c => c.ColumnID.ID == labelBy);
                }
                if (_labelBy == null)
                {
                    _labelBy = LabelByColumns.FirstOrDefault(c => c.IsIDColumn);
                }
                OnPropertyChanged("LabelBy");

                // The flag mutes the step callbacks during the restore. Saved indices outside the
                // current step count are ignored. If nothing ends up selected, the first step is
                // selected so the plot is never empty.
                _ignoreStepSelectionChanged = true;
                var selectedSteps = Utils.DeserializeInts(Settings.Get<string>("SignalBoxPlot_SelectedSteps", null));
                if (selectedSteps != null)
                {
                    foreach (var index in selectedSteps)
                    {
                        if (index >= 0 && index < Steps.Length)
                            Steps[index].IsSelected = true;
                    }
                }
                if (Steps.Length > 0)
                {
                    if (!Steps.Any(s => s.IsSelected))
                        Steps[0].IsSelected = true;
                }
                _ignoreStepSelectionChanged = false;
            }

            // Builds the buckets once after the restore. Without source data, this sets Buckets to
            // null.
            OnTableCollectionChanged(false);

            base.Initialize();
        }

        protected override void OnTableCollectionChanged(bool sortOnly)
        {
            // Buckets are rebuilt before the base class handles the change, so whatever it does
            // sees the new buckets.
            LoadBuckets();

            base.OnTableCollectionChanged(sortOnly);
        }

        protected override void GetAutoScaleRange(out GraphRange rangeX, out GraphRange rangeY)
        {
            // X is fixed at the default because there is no X range.
            rangeX = GraphRange.Default;

            double minVal = double.MaxValue;
            double maxVal = double.MinValue;

            if (Buckets != null)
            {
                foreach (var bucket in Buckets)
                {
                    foreach (var info in bucket.Infos)
                    {
                        if (info == null)
                            continue;

                        minVal = Math.Min(minVal, info.LowerWhisker);
                        maxVal = Math.Max(maxVal, info.UpperWhisker);
                    }
                }
            }

            // The check catches bounds still at their starting extremes, which happens when no
            // bucket had any info, and falls back to the default range.
            if (minVal.IsMinOrMax() || maxVal.IsMinOrMax())
            {
                rangeY = GraphRange.Default;
                return;
            }

            // Each side is padded by 2.5% of the span and then clamped at zero. Whiskers 0..40
            // give a buffer of 1, so -1..41 becomes 0..41.
            var buffer = (maxVal - minVal) * 0.025;
            minVal -= buffer;
            maxVal += buffer;

            if (minVal < 0)
                minVal = 0;
            if (maxVal < 0)
                maxVal = 0;

            rangeY = new GraphRange(minVal, maxVal);

            // An equal Min and Max is widened by 1 on each side. Both at 5 gives 4..6; both at 0
            // gives -1..1.
            if (rangeY.Min == rangeY.Max)
                rangeY = new GraphRange(rangeY.Min - 1, rangeY.Max + 1);

            // The result is rounded to a nice range with NumOfTicksX.
            rangeY = GraphHelper.RoundToNiceRange(rangeY, NumOfTicksX);
        }

        protected override void SetRange(GraphRange rangeX, GraphRange rangeY, bool autoScaleRange)
        {
            base.SetRange(rangeX, rangeY, autoScaleRange);
        }

        protected override FrameworkElement CreateNewView()
        {
            return new SignalBoxPlotView();
        }

        public override GraphType GraphType
        {
            get { return GraphType.SignalBoxPlot; }
        }

        protected override void OnSave()
        {
            // The label column is saved by its column ID, or null when none is set.
            var labelBy = (LabelBy == null ? (string)null : LabelBy.ColumnID.ID);
            Settings.Set<string>("SignalBoxPlot_LabelBy", labelBy);

            string selectedSteps = null;
            
            if (Steps != null)
            {
                var indices = new List<int>();
                for (int i = 0; i < Steps.Length; i++)
                {
                    if (Steps[i].IsSelected)
                        indices.Add(i);
                }
                // Selected steps are saved as their indices. When Steps is null, null is saved.
                selectedSteps = Utils.SerializeInts(indices);
            }
            Settings.Set("SignalBoxPlot_SelectedSteps", selectedSteps);

            base.OnSave();
        }

        protected override void OnDispose()
        {
            // Removes the handler added in the constructor.
            if (Table != null)
                Table.CurrentColumnsChanged -= Table_CurrentColumnsChanged;

            base.OnDispose();
        }
    }

    /// <summary>
    /// One selectable step in the box plot. The step named "Init", in any letter case, is displayed
    /// as "CEL". The callback runs after the change notification, and only on an actual change. The
    /// callback passed to the constructor must not be null, because every selection change invokes
    /// it.
    /// </summary>
    public class PercentileStepVM : TACResources.ViewModels.BaseVM
    {
        public string StepName { get; private set; }
        public string DisplayName { get; private set; }
        public int Index { get; private set; }

        private bool _isSelected;
        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                if (_isSelected == value)
                    return;
                _isSelected = value;
                OnPropertyChanged("IsSelected");

                _onIsSelectedChanged.Invoke(this);
            }
        }

        private readonly Action<PercentileStepVM> _onIsSelectedChanged;

        public PercentileStepVM(string stepName, int index, Action<PercentileStepVM> onIsSelectedChanged)
        {
            StepName = stepName;
            Index = index;
            if ("Init".Equals(stepName, StringComparison.OrdinalIgnoreCase))
                DisplayName = "CEL";
            else
                DisplayName = stepName;

            _onIsSelectedChanged = onIsSelectedChanged;
        }
    }
}
