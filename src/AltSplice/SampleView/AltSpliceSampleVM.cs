/*
 * Builds one track per sample for the current PSR cluster. For each sample in the contrast table
 * it reads each PSR's signal, the optional DABG value and the gene-level signal, and wraps them in
 * SampleTrackVM and SampleDataVM objects. Update sets the cluster and calls Reload, which rebuilds
 * everything; Reload also runs when the sample table's collection or the normalization choice
 * changes. Track colors follow the color scale and the contrast subgroups. The y range is either
 * computed from the signals or a custom range kept in viewer settings, and RefreshFlag increments
 * after every rebuild, selection change or color change to request a redraw.
 */
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using TACLibrary;
using TACLibrary.Analysis;
using TACLibrary.Config;
using TACLibrary.SampleData;
using TACResources;
using TACResources.ColorScale;
using TACResources.Graph;
using TACResources.Table;
using TACResources.ViewModels;
using TACViewerLibrary.Graph;
using TACViewerLibrary.Sample;

namespace TACViewerLibrary.AltSplice.SampleView
{
    public class AltSpliceSampleVM : DisposableVM
    {
        private readonly TACResult _tacResult;

        private PsrClusterVM _pc;
        public PsrClusterVM PC
        {
            get { return _pc; }
            set
            {
                // Setting PC alone does not reload tracks; Update sets it and then calls Reload.
                _pc = value;
                OnPropertyChanged("PC");
            }
        }

        private SampleTrackVM[] _samples;
        public SampleTrackVM[] Samples
        {
            get { return _samples; }
            private set
            {
                _samples = value;
                OnPropertyChanged("Samples");
            }
        }

        private GraphRange _customRangeY = GraphRange.Default;
        public GraphRange CustomRangeY
        {
            get { return _customRangeY; }
            set
            {
                if (_customRangeY == value) return;
                _customRangeY = value;
                OnPropertyChanged("CustomRangeY");
                // RangeY reads the custom range only when auto-scaling is off, so only then does
                // it change.
                if (!AutoScale)
                {
                    OnPropertyChanged("RangeY");
                }
            }
        }

        public GraphRange RangeY
        {
            get
            {
                return AutoScale ? AutoRangeY : CustomRangeY;
            }
        }

        private GraphRange _autoRangeY = GraphRange.Default;
        public GraphRange AutoRangeY
        {
            get { return _autoRangeY; }
            private set
            {
                if (_autoRangeY == value) return;
                _autoRangeY = value;
                OnPropertyChanged("AutoRangeY");
                if (AutoScale)
                {
                    OnPropertyChanged("RangeY");
                }
            }
        }


        private bool _autoScale = true;
        public bool AutoScale
        {
            get { return _autoScale; }
            private set
            {
                if (_autoScale == value) return;
                _autoScale = value;
                OnPropertyChanged("AutoScale");
                // Switching mode changes which range RangeY returns, so RangeY is always notified.
                OnPropertyChanged("RangeY");
            }
        }

        public FloatColorScaleVM SIColorScale { get; private set; }

        private TACViewerLibrary.Sample.ContrastSampleTableVM _sampleTable;
        private SampleDataVM _lastData = null;
        /// <summary>
        /// GetItemInfo caches the last data point it was asked about together with the list it
        /// built for it.
        /// </summary>
        private List<System.Tuple<string, string>> _lastDataInfo = null;

        //used by control for refresh signal. this is simply increment by 1 at each update
        private int _refreshFlag = -1;
        public int RefreshFlag
        {
            get
            {
                return _refreshFlag;
            }
            private set
            {
                _refreshFlag = value;
                OnPropertyChanged("RefreshFlag");
            }
        }

        private bool _useNormalizedSignals = true;
        public bool UseNormalizedSignals
        {
            get { return _useNormalizedSignals; }
            set
            {
                if (_useNormalizedSignals == value) return;
                _useNormalizedSignals = value;
                OnPropertyChanged("UseNormalizedSignals");
                // Reload reads raw signals again, so turning normalization off restores them;
                // auto-scaling is then switched on because the values have shifted.
                Reload();
                AutoScale = true;
            }
        }

        private readonly ViewerSetting _settings;

        public ICommand ConfigScaleCommand { get; private set; }

        public AltSpliceSampleVM(TACResult tacResult, ViewerSetting settings, FloatColorScaleVM siColorScale, TACViewerLibrary.Sample.ContrastSampleTableVM sampleTable, bool useNormalizedSignals)
        {
            this._tacResult = tacResult;

            _settings = settings;

            SIColorScale = siColorScale;
            SIColorScale.ColorScaleChanged += SIColorScale_ColorScaleChanged;

            _sampleTable = sampleTable;
            // Collection changes rebuild all tracks, while selection changes only request a
            // redraw.
            _sampleTable.Collection.CollectionChanged += SampleTable_CollectionChanged; ;
            _sampleTable.Collection.SelectionChanged += SampleTable_SelectionChanged;

            // The fields are assigned directly, bypassing the setters, so no Reload or
            // notification runs before a cluster exists.
            this._useNormalizedSignals = useNormalizedSignals;

            // Save writes both keys back, with the custom range stored as its ToString text for
            // GraphRange.Parse to read here.
            _autoScale = _settings.Get("AltSpliceSampleView_AutoScale", _autoScale); ;
            _customRangeY = TACResources.Graph.GraphRange.Parse(_settings.Get<string>("AltSpliceSampleView_CustomScale", null), GraphRange.Default);

            ConfigScaleCommand = new GenericCommand(ConfigScale);
        }

        private void SIColorScale_ColorScaleChanged()
        {
            UpdateSampleTrackColors();
            this.RefreshFlag++; // redraw selection
        }

        private void ConfigScale()
        {
            // The dialog starts from the current auto range and from the effective RangeY.
            ScaleSettingVM vm = new ScaleSettingVM(AutoScale, false, false, false, false, false, true, GraphRange.Default, AutoRangeY, GraphRange.Default, RangeY, new DefaultGraphOptions(), "X", "Y");
            TACViewerLibrary.Graph.ScaleSettingDialog dialog = new TACViewerLibrary.Graph.ScaleSettingDialog(vm);

            bool? config = DialogService.Instance.ShowDialog("Sample-Level Scale Settings", dialog, DialogButton.OKCancel, new System.Nullable<Size>(new System.Windows.Size(300, 250)));

            // Cancel or a null result leaves both settings as they were; choosing custom stores
            // the dialog's range as CustomRangeY.
            if (config == true)
            {
                if (dialog.ScaleSettings.AutoScale)
                {
                    AutoScale = true;
                }
                else
                {
                    AutoScale = false;
                    CustomRangeY = dialog.ScaleSettings.RangeY.GetRange();
                }
            }
        }

        /// <summary>
        /// Gets info for selected data point
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public List<System.Tuple<string, string>> GetItemInfo(SampleDataVM data)
        {
            // Repeated queries for the same data point, null after null included, return the
            // cached list without rebuilding it, so callers share one list instance.
            if (data == _lastData)
            {
                return _lastDataInfo;
            }
            if (data == null)
            {
                _lastDataInfo = null;
            }
            else
            {
                _lastDataInfo = new List<System.Tuple<string, string>>();
                _lastDataInfo.Add(new System.Tuple<string, string>("Sample", data.SampleTrack.SampleRow.ID));
                _lastDataInfo.Add(new System.Tuple<string, string>("ID", data.PSR.ID));
                // The Signal entry appears only for PSRs with data; SampleSignals is indexed by
                // the track's sample position and holds normalized values when
                // UseNormalizedSignals is on.
                if (data.PSR.HasData && data.PSR.SampleSignals != null)
                {
                    _lastDataInfo.Add(new System.Tuple<string, string>("Signal", TACLibrary.Utils.RoundFloatToString(data.PSR.SampleSignals[data.SampleTrack.SampleIndex])));
                }
            }
            _lastData = data;
            return _lastDataInfo;
        }

        public int SampleSelectionCount
        {
            get
            {
                if (_sampleTable == null)
                {
                    return 0;
                }
                return _sampleTable.Collection.SelectionCount;
            }
        }

        public void ClearSampleSelection()
        {
            if (_sampleTable != null)
            {
                _sampleTable.Collection.ClearSelection();
            }
        }

        public void OnItemsSelected(IEnumerable<SampleDataVM> items)
        {
            if (items == null || _sampleTable == null)
            {
                return;
            }
            // The set keeps one entry per sample row even when several PSRs of the same sample
            // were hit.
            HashSet<RowVM> rows = new HashSet<RowVM>();
            foreach (SampleDataVM item in items)
            {
                rows.Add(item.SampleTrack.SampleRow);
            }

            if (rows.Count == 0) // clicked nothing
            {
                _sampleTable.Collection.ClearSelection();
                return;
            }

            // With Control or Shift held, the new rows join the current selection; otherwise they
            // replace it.
            if (ResourceUtils.IsControlPressed || ResourceUtils.IsShiftPressed)
            {
                foreach (RowVM row in _sampleTable.Collection.SelectedRows)
                {
                    rows.Add(row);
                }
            }
            _sampleTable.Collection.Select(rows);
        }

        private void SampleTable_SelectionChanged(object sender, System.EventArgs e)
        {
            this.RefreshFlag++;
            OnPropertyChanged("SampleSelectionCount");
        }

        void SampleTable_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            Reload();
        }

        public void Update(PsrClusterVM pc)
        {
            this.PC = pc;
            Reload();
        }

        private void Reload()
        {
            // Without a cluster, a contrast or exon-level sample data, the tracks are cleared, but
            // the redraw and count notifications still fire.
            if (PC == null || _sampleTable == null || _sampleTable.CurrentContrast == null || _tacResult.SampleReader == null || !_tacResult.SampleReader.HasExonLevel)
            {
                Samples = null;
                this.RefreshFlag++;
                OnPropertyChanged("SampleSelectionCount");
                return;
            }
            SampleTrackVM[] newTracks = new SampleTrackVM[_sampleTable.Collection.Count];

            Dictionary<int, int> normalizeSubGroupDict = new Dictionary<int, int>();
            // each co-normalized subgroup is a group - its index being its relative position
            // for the gene-level (could be XEME) data
            for (int i = 0; i < _sampleTable.CurrentContrast.SubGroupCount; i++)
            {
                foreach (int sampleIndex in _sampleTable.CurrentContrast.GetSubGroupIndices(i))
                {
                    // A sample listed in more than one subgroup keeps the last one; samples listed
                    // in none get -1 below.
                    normalizeSubGroupDict[sampleIndex] = i;
                }
            }
            
            // Get PSR data
            int numSamples = _sampleTable.Collection.Count;
            // Signals are stored in table display order, where position i reads the file column
            // Collection[i].RowIndex; PSRs without data get null.
            foreach (PsrVM psr in PC.Psrs)
            {
                float[] newSignals;
                if (psr.HasData)
                {
                    ProbesetRow<float> dataRow = _tacResult.SampleReader.GetProbesetRow(true, false, psr.Row.RowIndex);
                    newSignals = new float[numSamples];
                    for (int i = 0; i < numSamples; i++)
                    {
                        int sampleIndex = _sampleTable.Collection[i].RowIndex;
                        newSignals[i] = dataRow.Samples[sampleIndex];
                    }
                }
                else
                {
                    newSignals = null;
                }
                psr.SampleSignals = newSignals;
            }

            // Get PSR DABG data
            if (_tacResult.SampleReader.HasDABG)
            {
                // each psr 
                foreach (PsrVM psr in PC.Psrs)
                {
                    float[] newDabgs;
                    if (psr.HasData)
                    {
                        // The same read with the second flag set fills SampleDabgs in the same
                        // order; when the reader has no DABG, SampleDabgs is left as it was.
                        ProbesetRow<float> dataRow = _tacResult.SampleReader.GetProbesetRow(true, true, psr.Row.RowIndex);

                        newDabgs = new float[numSamples];
                        for (int i = 0; i < numSamples; i++)
                        {
                            int sampleIndex = _sampleTable.Collection[i].RowIndex;
                            newDabgs[i] = dataRow.Samples[sampleIndex];
                        }
                    }
                    else
                    {
                        newDabgs = null;
                    }
                    psr.SampleDabgs = newDabgs;
                }
            }

            // Get TC data
            ProbesetRow<float> tcRow = _tacResult.SampleReader.GetProbesetRow(false, false, PC.TCRowIndex);
            {
                int i = 0;
                foreach (RowVM row in _sampleTable.Collection)
                {
                    float signal = tcRow.Samples[row.RowIndex];

                    int groupIndex;
                    if (!normalizeSubGroupDict.TryGetValue(row.RowIndex, out groupIndex))
                    {
                        groupIndex = -1;
                    }

                    // The track gets its display position i, which indexes the per-PSR arrays, the
                    // PSR count for its PSRs array, its subgroup and the gene-level signal.
                    SampleTrackVM stvm = new SampleTrackVM(row, i, PC.Psrs.Count, groupIndex, signal);

                    // create entries for each PSR
                    for (int m = 0; m < PC.Psrs.Count; m++)
                    {
                        PsrVM psr = PC.Psrs[m];
                        // Slot m pairs this track with PSR m, so track.PSRs follows the order of
                        // PC.Psrs.
                        stvm.PSRs[m] = new SampleDataVM(stvm, psr);
                    }

                    newTracks[i] = stvm;

                    i++;
                }

                // Normalization subtracts the gene-level signal in place; for example, a PSR
                // signal of 8.5 with a gene-level signal of 6.0 becomes 2.5. The arrays were
                // freshly read above, so each Reload subtracts only once.
                if (UseNormalizedSignals)
                {
                    foreach (SampleTrackVM track in newTracks)
                    {
                        float geneLevel = track.GeneLevelSignal;
                        foreach (SampleDataVM data in track.PSRs)
                        {
                            if (data.PSR.SampleSignals != null)
                            {                             
                                data.PSR.SampleSignals[track.SampleIndex] = data.PSR.SampleSignals[track.SampleIndex] - geneLevel;
                            }
                        }
                    }
                }

                // Samples is assigned before coloring and scaling because UpdateSampleTrackColors
                // reads it and UpdateAutoScale reads the normalized signals.
                Samples = newTracks;
                UpdateSampleTrackColors();
                UpdateAutoScale();
            }            

            // Fire selection refresh
            this.RefreshFlag++;
            OnPropertyChanged("SampleSelectionCount");
        }
     

        /// <summary>
        /// Tracks whose sample is in no subgroup are gray. For a one-way ANOVA contrast, group 0
        /// takes the scale's upper color and group 1 its lower color. All other groups use
        /// ResourceUtils.IndexToColor2 of the group index.
        /// </summary>
        private void UpdateSampleTrackColors()
        {
            if (Samples == null || _sampleTable == null || _sampleTable.CurrentContrast == null || SIColorScale == null)
            {
                return;
            }
            bool useDefaultSubGroupColoring = _sampleTable.CurrentContrast.ContrastType == ContrastType.OneWayAnova;

            foreach (SampleTrackVM track in Samples)
            {
                //Check GroupConfig set.
                if (track.GroupIndex < 0)
                {
                    track.Color = Colors.Gray;
                }
                else if (useDefaultSubGroupColoring)
                {
                    //use default Sample track coloring for 1 way anova
                    if (track.GroupIndex == 0)
                    {
                        track.Color = SIColorScale.UpperColor;
                    }
                    else if (track.GroupIndex == 1)
                    {
                        track.Color = SIColorScale.LowerColor;
                    }
                    else
                    {
                        track.Color = ResourceUtils.IndexToColor2(track.GroupIndex);
                    }
                }
                else
                {
                    track.Color = ResourceUtils.IndexToColor2(track.GroupIndex);
                }
            }
        }

        /// <summary>
        /// Scans every non-null PSR signal array: min rises to the largest signal and max falls to
        /// the smallest, so GraphRange(max, min) gets the smallest value first; signals -1.2, 0.5
        /// and 2.0 give (-1.2, 2.0).
        /// </summary>
        private void UpdateAutoScale()
        {
            if (PC == null)
            {
                return;
            }
            float min = float.MinValue;
            float max = float.MaxValue;
            foreach (PsrVM psr in PC.Psrs)
            {
                if (psr.SampleSignals != null)
                {
                    foreach (float signal in psr.SampleSignals)
                    {
                        if (min < signal) min = signal;
                        if (signal < max) max = signal;
                    }
                }
            }
            // With no signals, both keep their starting values and the range becomes (0, 1).
            if (min == float.MinValue || max == float.MaxValue)
            {
                min = 1;
                max = 0;
            }
            GraphRange range = new GraphRange(max, min);
            // A single repeated value such as 3.0 would give a zero-height range, so it becomes
            // (3, 4) before GraphHelper.RoundToNiceRange rounds it.
            if (range.Min == range.Max)
            {
                range = new GraphRange(range.Min, range.Max+1);
            }
            AutoRangeY = GraphHelper.RoundToNiceRange(range, 5);
        }

        /// <summary>
        /// Writes both scale settings under the keys the constructor reads.
        /// </summary>
        public void Save()
        {
            _settings.Set("AltSpliceSampleView_AutoScale", this.AutoScale);
            _settings.Set("AltSpliceSampleView_CustomScale", this.CustomRangeY.ToString());
        }

        /// <summary>
        /// Unsubscribing from the color scale and the sample table stops them from holding or
        /// calling this instance after disposal.
        /// </summary>
        protected override void OnDispose()
        {
            if (SIColorScale != null)
            {
                SIColorScale.ColorScaleChanged -= SIColorScale_ColorScaleChanged;
                SIColorScale = null;
            }
            if (_sampleTable != null)
            {
                _sampleTable.Collection.CollectionChanged -= SampleTable_CollectionChanged;
                _sampleTable.Collection.SelectionChanged -= SampleTable_SelectionChanged;
                _sampleTable = null;
            }
            base.OnDispose();
        }
    
    }
}
