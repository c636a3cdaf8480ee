/*
 * Supplies the data for a bar graph of one probeset's signals. For the first selected probeset row
 * and the current contrast, each group-average column becomes a group; its bars are that column's
 * value plus the per-sample signals read from the result's sample reader. Samples are matched to
 * sample-table rows by RowIndex so they can be shown and selected there. Handlers attached in the
 * constructor are detached in OnDispose. Column, contrast, sample-collection and table-selection
 * changes call NeedUpdate, whose Update reruns Initialize, while sample selection changes only
 * bump RefreshFlag.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;
using System.Linq;
using TACLibrary;
using TACResources;
using TACResources.Graph;
using TACResources.Table;
using TACViewerLibrary.Sample;

namespace TACViewerLibrary.Graph.ProbesetDetail
{
    /// <summary>
    /// One bar group: Index is its position among the ordered group-average columns, Signal may be
    /// NaN, and Samples holds only the samples found in the sample table.
    /// </summary>
    public class ProbesetDetailGroup
    {
        public int Index { get; set; }
        public string Name { get; set; }
        public float Signal { get; set; }
        public List<ProbesetSample> Samples { get; set; }
    }

    /// <summary>
    /// Row links the bar back to its sample-table row for selection and tooltip text.
    /// </summary>
    public class ProbesetSample
    {
        public RowVM Row { get; set; }
        public float Signal { get; set; }
    }

    public class ProbesetDetailTabVM : OnDemandGraphTabVM
    {
        private TableVM _probesetTable;
        private TACLibrary.Table.ITableAccessor _probesetTableAccessor;
        private SampleTableVM _sampleTable;
        private readonly TACResult _tacResult;

        private List<ProbesetDetailGroup> _groups;
        public List<ProbesetDetailGroup> Groups
        {
            get { return _groups; }
            private set
            {
                _groups = value;
                OnPropertyChanged("Groups");
            }
        }

        /// <summary>
        /// Starts as an empty list, but LoadAnnotations can return null, so readers must accept a
        /// null list.
        /// </summary>
        private List<Tuple<string, string>> _annotations = new List<Tuple<string, string>>(0);
        public List<Tuple<string, string>> Annotations
        {
            get { return _annotations; }
            set
            {
                _annotations = value;
                OnPropertyChanged("Annotations");
            }
        }

        public override GraphType GraphType { get { return GraphType.ProbesetDetail; } }

        /// <summary>
        /// Only a Y range applies; the X axis is the fixed list of groups, and no X or Y data
        /// column is chosen.
        /// </summary>
        public override bool HasRangeX { get { return false; } }
        public override bool HasRangeY { get { return true; } }

        public override bool HasColX { get { return false; } }
        public override bool HasColY { get { return false; } }

        public override bool IsColXNumeric { get { return false; } }
        public override bool IsColYNumeric { get { return false; } }

        /// <summary>
        /// Keeps the tables and attaches to their events; each subscription here has a matching
        /// removal in OnDispose, and the two must be kept in step.
        /// </summary>
        public ProbesetDetailTabVM(
            TACResult tacResult,
            TableVM probesetTable,
            SampleTableVM sampleTable,
            TACLibrary.Config.ViewerSetting settings)
            : base("Sample Signals",
                probesetTable,
                null,
                null,
                null,
                null,
                settings,
                new DefaultGraphOptions()
                {
                    LabelSize = 6,
                    AutoScale = true,
                    GraphShape = GraphShape.Bar,
                    ShowGridY = true,
                })
        {
            _tacResult = tacResult;

            _probesetTable = probesetTable;

            _probesetTableAccessor = _probesetTable.TableAccessor;
            _probesetTableAccessor.ColumnsChanged += _probesetTableAccessor_ColumnsChanged;

            _probesetTable.CurrentColumnsChanged += _probesetTable_CurrentColumnsChanged;
            _probesetTable.CurrentContrastChanged += _probesetTable_CurrentContrastChanged;

            _sampleTable = sampleTable;
            _sampleTable.Collection.CollectionChanged += _sampleTable_CollectionChanged;
            _sampleTable.Collection.SelectionChanged += _sampleTable_SelectionChanged;
        }

        /// <summary>
        /// Recomputes only the annotations, since a column change can add or remove annotation
        /// columns; the groups are left as they are.
        /// </summary>
        private void _probesetTableAccessor_ColumnsChanged(TACLibrary.Table.ITableAccessor arg1, List<TACLibrary.Table.TableAccessorColumnChangeEventArgs> arg2)
        {
            if (_probesetTable != null && !Disposed)
            {
                Annotations = LoadAnnotations(_probesetTable.Collection.SelectedRows.FirstOrDefault());
            }
        }

        /// <summary>
        /// Returns null when there is no selected row or the model is disposed. Otherwise it
        /// returns pairs of column name and text value in CurrentColumns order, skipping the ID
        /// column, every column that is neither an annotation nor a name column, and empty values.
        /// </summary>
        private List<Tuple<string, string>> LoadAnnotations(RowVM selectedRow)
        {
            if (_probesetTable == null || Disposed || selectedRow == null)
            {
                return null;
            }

            var result = new List<Tuple<string, string>>();

            foreach (var col in _probesetTable.CurrentColumns)
            {
                if (col.IsIDColumn)
                {
                    continue;
                }

                if (col.ColumnType != TACLibrary.Table.TableColumnType.Annotation &&
                    col.ColumnType != TACLibrary.Table.TableColumnType.Name)
                {
                    continue;
                }

                string val = ResourceUtils.GetValue<string>(col.GetStringValueRetriever(false), selectedRow, null);
                if (string.IsNullOrEmpty(val))
                {
                    continue;
                }

                result.Add(new Tuple<string, string>(col.ColumnName, val));
            }

            return result;
        }

        /// <summary>
        /// Selects the sample-table rows behind the given bars; the HashSet drops duplicate rows,
        /// and with Ctrl or Shift held the current selection is added, so the click extends the
        /// selection instead of replacing it. The table then scrolls to the selection.
        /// </summary>
        public void SelectPoints(IEnumerable<ProbesetSample> pointsToSelect)
        {
            if (pointsToSelect == null)
            {
                return;
            }

            var rowsToSelect = _sampleTable;
            if (rowsToSelect == null)
            {
                return;
            }

            HashSet<RowVM> set = new HashSet<RowVM>();
            foreach (var p in pointsToSelect)
            {
                set.Add(p.Row);
            }

            if (ResourceUtils.IsControlPressed || ResourceUtils.IsShiftPressed)
            {
                foreach (var row in rowsToSelect.Collection.SelectedRows)
                {
                    set.Add(row);
                }
            }

            rowsToSelect.Collection.Select(set);
            rowsToSelect.ScrollToSelection();
        }

        ProbesetSample _lastSample;
        List<Tuple<string, string>> _lastSampleInfo;
        /// <summary>
        /// Caches the last sample asked for by reference, so repeated calls for the same bar return
        /// the same list instance; a different sample rebuilds the list with the sample ID and the
        /// rounded signal.
        /// </summary>
        public List<Tuple<string, string>> GetSampleInfo(ProbesetSample sample)
        {
            if (sample == null)
            {
                return null;
            }
            if (_lastSample == sample)
            {
                return _lastSampleInfo;
            }
            _lastSample = sample;
            var row = sample.Row;

            _lastSampleInfo = new List<Tuple<string, string>>()
            {
                new Tuple<string, string>("Sample", row.ID), 
                new Tuple<string, string>("Signal", Utils.RoundFloatToString(sample.Signal))
            };
            
            return _lastSampleInfo;
        }

        protected override void OnClearSelection()
        {
            if (_sampleTable != null)
            {
                _sampleTable.Collection.ClearSelection();
            }
        }

        private void _probesetTable_CurrentContrastChanged(object sender, EventArgs e)
        {
            NeedUpdate();
        }

        private void _probesetTable_CurrentColumnsChanged(object sender, DatabindableEventArgs e)
        {
            NeedUpdate();
        }

        /// <summary>
        /// A selection change only alters highlighting, so a redraw through RefreshFlag is enough
        /// and the groups are not rebuilt.
        /// </summary>
        private void _sampleTable_SelectionChanged(object sender, EventArgs e)
        { 
            RefreshFlag = RefreshFlag + 1;
        }

        private void _sampleTable_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            NeedUpdate();
        }

        protected override void OnTableSelectionChanged()
        {
            NeedUpdate();
        }

        /// <summary>
        /// The Y range always starts at 0, and its top is the largest non-NaN group or sample
        /// signal plus 2.5 percent; a top of 8 becomes 8.2 before rounding to a nice range. With no
        /// groups, the current RangeY is kept.
        /// </summary>
        protected override void GetAutoScaleRange(out GraphRange rangeX, out GraphRange rangeY)
        {
            rangeX = GraphRange.Default;
            if (Groups == null || Groups.Count == 0)
            {
                rangeY = RangeY;
                return;
            }

            double min = 0;
            double max = double.MinValue;
            foreach (var g in Groups)
            {
                if (!float.IsNaN(g.Signal)) max = Math.Max(max, g.Signal);
                foreach (var sample in g.Samples)
                {
                    if (!float.IsNaN(sample.Signal)) max = Math.Max(max, sample.Signal);
                }
            }
            // If max is still double.MinValue, there were no signals (NaN ones are skipped) to take
            // it from, so the default range is used.
            if (Utils.IsMinOrMax(max))
            {
                rangeY = GraphRange.Default;
                return;
            }
            double buffer = (max - min) * 0.025;
            max += buffer;
            // All-negative signals clamp the top to 0: a max of -3 becomes -3.075 and then 0,
            // giving [0, 0], which the next step widens to [-1, 1].
            if (max < 0)
            {
                max = 0;
            }
            rangeY = new GraphRange(min, max);
            // A zero-height range is widened by 1 on each side so the axis has a span to draw.
            if (rangeY.Min == rangeY.Max)
            {
                rangeY = new GraphRange(rangeY.Min - 1, rangeY.Max + 1);
            }
            rangeY = GraphHelper.RoundToNiceRange(rangeY, NumOfTicksX);
        }

        protected override void Update()
        {
            Initialize();
        }

        /// <summary>
        /// Rebuilds the title, groups and annotations from the current selection; with no selected
        /// probeset row or no current contrast, all three become null.
        /// </summary>
        public override void Initialize()
        {
            if (_sampleTable == null || _probesetTable == null || Disposed)
            {
                return;
            }

            string title = null;
            List<ProbesetDetailGroup> groups = null;

            var row = _probesetTable.Collection.SelectedRows.FirstOrDefault();
            var contrastVM = _probesetTable.CurrentContrast;
            if (row != null && contrastVM != null)
            {
                title = row.ID;
                // Group-average columns are ordered by ColumnOrderIndex, so the bars follow the
                // table's column order.
                var inGroupColumns = _probesetTable.AllColumns
                    .Where(c => TACLibrary.ColumnKeys_Analysis.Group_Avg.IsGroupAvgColumn(c.ColumnID.ColumnKey))
                    .OrderBy(c => c.ColumnOrderIndex).ToArray();

                groups = new List<ProbesetDetailGroup>(inGroupColumns.Length);

                // Sample rows are keyed by RowIndex, and the same index addresses
                // samplesRow.Samples below; this relies on a sample row's RowIndex matching its
                // position in the reader's per-probeset sample array.
                Dictionary<int, RowVM> allSampleRows = new Dictionary<int, RowVM>(_sampleTable.Collection.Count);
                foreach (var r in _sampleTable.Collection)
                {
                    allSampleRows[r.RowIndex] = r;
                }
                var samplesRow = _tacResult.SampleReader.GetProbesetRow(false, false, row.RowIndex);

                for (int colI = 0; colI < inGroupColumns.Length; colI++)
                {
                    var col = inGroupColumns[colI];
                    // The group index taken from the column key is what the contrast uses to name
                    // the group and list its member sample indices.
                    int groupIndex = Utils.GetGroupColumnIndex(col.ColumnID.ColumnKey);

                    // NaN is passed as the default for this cell, and GetAutoScaleRange skips NaN
                    // signals.
                    float signal = ResourceUtils.GetValue(col.GetFloatValueRetriever(), row, Single.NaN);

                    string name = contrastVM.GetSubGroupName(groupIndex);
                    int[] groupSampleIndices = contrastVM.GetSubGroupIndices(groupIndex);

                    var infoGroup = new ProbesetDetailGroup()
                    {
                        Index = colI,
                        Signal = signal,
                        Name = name,
                        Samples = new List<ProbesetSample>(groupSampleIndices.Length)
                    };

                    foreach (var uniqueSampleI in groupSampleIndices)
                    {
                        RowVM r;
                        // Subgroup samples that have no row in the sample table are left out of
                        // the group.
                        if (!allSampleRows.TryGetValue(uniqueSampleI, out r))
                        {
                            continue;
                        }
                        ProbesetSample sr = new ProbesetSample()
                        {
                            Row = r,
                            Signal = samplesRow.Samples[uniqueSampleI]
                        };
                        infoGroup.Samples.Add(sr);
                    }

                    groups.Add(infoGroup);
                }
            }
            // All new data is assigned before base.Initialize runs.
            Annotations = LoadAnnotations(row);
            GraphTitle = title;
            Groups = groups;
            base.Initialize();
        }


        protected override FrameworkElement CreateNewView()
        {
            return new ProbesetDetailTabView();
        }

        /// <summary>
        /// Detaches every handler the constructor attached and nulls the fields, so Initialize and
        /// LoadAnnotations return early if they are called afterwards.
        /// </summary>
        protected override void OnDispose()
        {
            if (_probesetTableAccessor != null)
            {
                _probesetTableAccessor.ColumnsChanged -= _probesetTableAccessor_ColumnsChanged;
                _probesetTableAccessor = null;
            }
            if (_probesetTable != null)
            {
                _probesetTable.CurrentColumnsChanged -= _probesetTable_CurrentColumnsChanged;
                _probesetTable.CurrentContrastChanged -= _probesetTable_CurrentContrastChanged;
                _probesetTable = null;
            }
            if (_sampleTable != null)
            {
                _sampleTable.Collection.CollectionChanged -= _sampleTable_CollectionChanged;
                _sampleTable.Collection.SelectionChanged -= _sampleTable_SelectionChanged;
                _sampleTable = null;
            }

            base.OnDispose();
        }
    }
}
