/*
 * View model for a genomic view of one PSR cluster. It holds the cluster, its transcripts and
 * their numbered exons, one signal track per contrast subgroup and a splicing-index track, plus
 * display options that are read from and written back to ViewerSetting. The constructor restores
 * settings, loads the per-group columns for the current contrast and subscribes to p-value,
 * transcript-display-mode and color-scale changes. Update is then called for each new cluster: it
 * rebuilds transcript view models, numbers exons, sorts isoforms and refreshes track values.
 * Changing CurrentContrast reloads columns and re-sorts, and OnDispose detaches the handlers the
 * constructor attached.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Input;
using TACLibrary;
using TACLibrary.Analysis;
using TACLibrary.Config;
using TACLibrary.Table;
using TACResources;
using TACResources.ColorScale;
using TACResources.Table;
using TACResources.ViewModels;
using TACViewerLibrary.AltSplice.SampleView;
using TACViewerLibrary.Sample;

namespace TACViewerLibrary.AltSplice.GenomicView {
	public class GenomicVM : DisposableVM {
		readonly ITableAccessor _tcTable;
		
		ViewProperty<TranscriptDisplayMode> _transcriptDisplayMode;
		List<TranscriptVM> _transcripts;
		PsrClusterVM _pc;
		ViewProperty<PValueType> _pValueMode;
		ViewProperty<float>      _pValueCutoff;
		
		readonly ViewerSetting _settings;
		bool _showSampleView = true;
		public event Action<ProbesetVM> ItemDoubleClicked;
		public event EventHandler<DatabindableEventArgs> ZoomAndScrollToItemEvent;
		double _scale = 0.1;
		GenomicViewMode _viewMode;

		public List<TranscriptVM> Transcripts {
			get { return _transcripts; }
			private set {
				// Replacing the list disposes every TranscriptVM in the old one, so callers must
				// not keep using old entries after Update.
				if (_transcripts != null)
					foreach (var t in _transcripts)
						t.Dispose();
				_transcripts = value;
				OnPropertyChanged("Transcripts");
			}
		}

		List<ITableColumn<bool>> _geneExpressedCols;
		ITableColumn<float> _geneFoldChangeCol;
		List<ITableColumn<float>> _geneIntensityCols;

		readonly int _totalSampleCount;
		bool _enableTooltip = true;
		bool _showJunction = true;
		List<Tuple<int,string>> _displayModeCollection;
		List<PsrClusterTrackVM> _signalTracks;
		
		public PsrClusterVM PC {
			get { return _pc; }
			private set {
				_pc = value;
				// GeneInfos is computed from PC, so its change is raised together with PC.
				OnPropertyChanged("PC", "GeneInfos");
			}
		}

		public event EventHandler<DatabindableEventArgs> DataLoaded;

		public ViewerSetting Settings {
			get { return _settings; }
		}

		public TranscriptDisplayModeVM TranscriptDisplayModeVM { get; private set; }
		public AltSpliceSampleVM SampleView { get; private set; }

		public bool ShowSampleView {
			// Reads false whenever there is no SampleView, even if the stored flag is true.
			get { return _showSampleView && SampleView != null; }
			set {
				if (_showSampleView == value) return;

				// Turning the view on with more samples than WARN_SHOW_SAMPLE_COUNT asks for
				// confirmation; any result other than true, including a closed dialog, keeps it
				// off. PropertyChanged is raised even when the value ends up unchanged.
				if (value && SampleView != null && _totalSampleCount > VisualizationConstants.WARN_SHOW_SAMPLE_COUNT) {
					var showDialog =
						DialogService.Instance.ShowMessage(
							"It might take some time to display a lot of samples. Are you sure you want to show sample signals?", "Show Sample Signals", DialogButton.YesNo);
					if (showDialog != true)
						value = false;
				}
				_showSampleView = value;
				OnPropertyChanged("ShowSampleView");
			}
		}

		public double Scale {
			get { return _scale; }
			set {
				if (_scale == value) return;
				_scale = value;
				OnPropertyChanged("Scale");
			}
		}

		public bool EnableTooltip {
			get { return _enableTooltip; }
			set { SetField(ref _enableTooltip, value, "EnableTooltip"); }
		}

		public bool ShowJunction {
			get { return _showJunction; }
			set { SetField(ref _showJunction, value, "ShowJunction"); }
		}

		public GenomicViewMode ViewMode {
			get { return _viewMode; }
			set {
				if (_viewMode == value) return;
				_viewMode = value;
				OnPropertyChanged("ViewMode");
				// Raises DataLoaded with a null payload, unlike Update, which passes this VM.
				if (DataLoaded != null)
					DataLoaded(this, new DatabindableEventArgs(null));
			}
		}

		public FloatColorScaleVM SIColorScale { get; private set; }
		public FloatColorScaleVM IntensityColorScale { get; private set; }

		public FloatColorMap ColorMap {
			get {
				// A display mode of -1 means splicing index and uses SIColorScale; 0 or above
				// selects a group signal track and uses IntensityColorScale.
				if (_currentDisplayMode >= 0)
					return IntensityColorScale.ColorMap;
				return SIColorScale.ColorMap;
			}			
		}

		public int CurrentDisplayMode {
			get { return _currentDisplayMode; }
			// There is no equality check, so every assignment raises both CurrentDisplayMode and
			// ColorMap, because ColorMap depends on the mode.
			set {
				_currentDisplayMode = value;
				OnPropertyChanged("CurrentDisplayMode");
				OnPropertyChanged("ColorMap");
			}
		}

		public List<Tuple<int,string>> DisplayModeCollection {
			get { return _displayModeCollection; }
			private set { SetField(ref _displayModeCollection, value, "DisplayModeCollection"); }
		}

		public List<PsrClusterTrackVM> SignalTracks {
			get { return _signalTracks; }
			set {
				_signalTracks = value;
				OnPropertyChanged("SignalTracks");

				// Index -1 always comes first, followed by one entry per track. For example,
				// subgroups "A" and "B" give (-1,"Splicing Index"), then the first track's
				// GroupIndex with "A Signal", then "B Signal".
				var displayModeCollection = new List<Tuple<int, string>>();
				displayModeCollection.Add(new Tuple<int, string>(-1, "Splicing Index"));
				if (SignalTracks != null) {
					foreach (var track in SignalTracks) {
						displayModeCollection.Add(new Tuple<int, string>(track.GroupIndex, track.GroupName + " Signal"));
					}
				}
				DisplayModeCollection = displayModeCollection;
			}
		}

		System.Windows.FrameworkElement _view;
		public System.Windows.FrameworkElement View {
			// Created lazily on first access with this VM as its DataContext; later reads return
			// the same instance.
			get { return _view ?? (_view = new GenomicView { DataContext = this }); }
		}
		public ICommand ClearSampleSelectionCommand { get; private set; }
		public ICommand CopyPositionCommand { get; private set; }
		public ICommand LinkOutCommand { get; private set; }
		public ICommand CopyInfoCommand { get; private set; }
		public ICommand ClearAllSelectionCommand { get; private set; }

		/// <summary>
		/// Pairs each label shown to the user with the GenomicViewMode it selects.
		/// </summary>
		readonly Tuple<string, GenomicViewMode>[] _viewModes = new[] {
			new Tuple<string, GenomicViewMode>("Structure View", GenomicViewMode.StructureView),
			new Tuple<string, GenomicViewMode>("Genomic View (Truncated)", GenomicViewMode.TruncatedView),
			new Tuple<string, GenomicViewMode>("Genomic View", GenomicViewMode.GenomicView)
		};

		public Tuple<string, GenomicViewMode>[] ViewModes { get { return _viewModes; } }

		bool _useNormalizedSignals = true;
		ContrastVM _currentContrast;
		int _currentDisplayMode = -1;

		public ContrastVM CurrentContrast {
			get { return _currentContrast; }
			set {
				// There is no equality check, so reassigning the same contrast still reloads
				// columns, re-sorts and refreshes tracks.
				_currentContrast = value;
				OnPropertyChanged("CurrentContrast");
				OnCurrentContrastChanged();
			}
		}

        readonly TableVM _pjTableVM;

		public GenomicVM(
            TACResult tacResult,
			ContrastVM currentContrast,
			ITableAccessor tcTable, 
			ITableAccessor pjTable, 
			FloatColorScaleVM siColorScale, 
			FloatColorScaleVM intensityColorScale, 
			ViewProperty<PValueType> pValueMode,
			ViewProperty<float> pValueCutoff, 
			ViewerSetting settings,
			ContrastSampleTableVM sampleTable,
			TableVM pjTableVM
			) {
			// Assigned to the field rather than the property so that OnCurrentContrastChanged does
			// not run mid-construction; LoadColumns below reads it.
			_currentContrast = currentContrast;
			_tcTable = tcTable;
			_settings = settings;
			_pValueCutoff = pValueCutoff;
			// A change to the p-value cutoff or p-value type re-sorts the isoforms, because both
			// feed IsoformSorter scores.
			_pValueCutoff.PropertyChanged += SortIsoforms;
			_pValueMode = pValueMode;
			_pValueMode.PropertyChanged += SortIsoforms;
			_pjTableVM = pjTableVM;

            SIColorScale = siColorScale;
			SIColorScale.ColorScaleChanged += SIColorScaleChanged;
			IntensityColorScale = intensityColorScale;
			IntensityColorScale.ColorScaleChanged += IntensityColorScaleChanged;

			_transcriptDisplayMode = new ViewProperty<TranscriptDisplayMode>(TranscriptDisplayMode.Ixmelor);

			// Read before LoadColumns so that LoadColumns can reset a stored mode that exceeds the
			// new track count.
			_currentDisplayMode = _settings.Get<int>("GenomicView_DisplayMode", -1);

			LoadColumns();

			bool showJunction;
			// The out-parameter overloads override the field defaults only when Get returns true.
			if(_settings.Get<bool>("GenomicView_ShowJunction", out showJunction)) {
				_showJunction = showJunction;
			}

			bool enableTooltip;
			if (_settings.Get<bool>("GenomicView_EnableTooltip", out enableTooltip)) {
				_enableTooltip = enableTooltip;
			}

			string transcriptDisplayModeStr;
			if(_settings.Get<string>("GenomicView_TranscriptDisplayMode", out transcriptDisplayModeStr)) {
				// Enum.Parse throws for a stored name that is not a TranscriptDisplayMode member,
				// whereas the view mode below uses TryParse and falls back silently.
				_transcriptDisplayMode.Property = (TranscriptDisplayMode)Enum.Parse(typeof(TranscriptDisplayMode), transcriptDisplayModeStr);
			}

			// Large sample sets start with the sample view hidden, but a stored
			// GenomicView_ShowSamplesView setting below overrides this without showing the
			// confirmation dialog.
			_totalSampleCount = sampleTable.FullCollection.Length;
			if (_totalSampleCount > VisualizationConstants.WARN_SHOW_SAMPLE_COUNT)
				_showSampleView = false;

            GenomicViewMode viewMode;
            var viewModeStr = _settings.Get<string>("GenomicView_ViewMode", string.Empty);
            if (!string.IsNullOrEmpty(viewModeStr) && Enum.TryParse(viewModeStr, out viewMode))
                _viewMode = viewMode;

            // showJunction is reused as a scratch variable for the remaining bool settings.
            if (_settings.Get<bool>("GenomicView_ShowSamplesView", out showJunction)) {
                _showSampleView = showJunction;
            }

            if (_settings.Get<bool>("GenomicView_UseNormalizedSignals", out showJunction)) {
                _useNormalizedSignals = showJunction;
            }
            

            TranscriptDisplayModeVM = new TranscriptDisplayModeVM(_transcriptDisplayMode);
            // Changing how transcripts are displayed also triggers a re-sort.
            _transcriptDisplayMode.PropertyChanged += SortIsoforms;

            // The sample view exists only when the result has a sample reader with exon-level
            // data; otherwise SampleView stays null and the sample-related members do nothing.
            if (tacResult.SampleReader != null && tacResult.SampleReader.HasExonLevel) {
                SampleView = new AltSpliceSampleVM(tacResult, settings.GetSubConfig("AltSpliceSampleSubConfig"), siColorScale, sampleTable, _useNormalizedSignals);
			}

			ClearSampleSelectionCommand = new GenericCommand(ClearSampleSelection);
			CopyPositionCommand = new GenericCommand(CopyPosition);
			LinkOutCommand = new GenericCommand<string>(LinkOut);
			CopyInfoCommand = new GenericCommand(CopyInfo);
			ClearAllSelectionCommand = new GenericCommand(ClearAllSelection);

			// PC is still null at this point, so this call only resets every track to NaN and an
			// empty label.
			UpdateProperties();
		}
		
		public IEnumerable<KeyValuePair<string, string>> GeneInfos {
			get {
				// Yields nothing without a cluster; the gene symbol, group and description entries
				// are skipped when empty. CopyInfo joins these entries into "Key: Value" lines.
				if (PC == null) yield break;
				yield return new KeyValuePair<string, string>("ID", PC.GeneInfo.TCID);
				if(!string.IsNullOrEmpty(PC.GeneInfo.GeneSymbol))
					yield return new KeyValuePair<string, string>("Gene Symbol", PC.GeneInfo.GeneSymbol);
				yield return new KeyValuePair<string, string>("Location", PC.GeneInfo.Location);
				yield return new KeyValuePair<string, string>("Strand", PC.GeneInfo.StrandString);
				if (!string.IsNullOrEmpty(PC.GeneInfo.Group))
					yield return new KeyValuePair<string, string>("Group", PC.GeneInfo.Group);
				if (!string.IsNullOrEmpty(PC.GeneInfo.Description))
					yield return new KeyValuePair<string, string>("Description", PC.GeneInfo.Description);
			}
		}
		
		/// <summary>
		/// Clears sample, isoform, PSR and PJ table selections, skipping any part that is absent.
		/// </summary>
		void ClearAllSelection() {
			ClearSampleSelection();
			ClearIsoformsSelection();
			if (PC != null)
				PC.ClearSelection();
			if (_pjTableVM != null)
				_pjTableVM.Collection.ClearSelection();
		}

		void CopyInfo() {       
			if (PC != null) {
				ResourceUtils.SetClipboardText(string.Join(Environment.NewLine, GeneInfos.Select(c => string.Format("{0}: {1}", c.Key, c.Value))), true);
			}
		}

		void CopyPosition() {
			if (PC == null) return;
			ResourceUtils.SetClipboardText(PC.GeneInfo.Location, true);
		}

		void LinkOut(string database) {
			// The database name is matched case-insensitively; only "UCSC" and "Ensembl" do
			// anything, and both link to the cluster's position.
			if (PC == null || string.IsNullOrEmpty(database)) return;
			if (database.Equals("UCSC", StringComparison.OrdinalIgnoreCase))
				PC.LinkToUCSC(PC.Position);
		    if (database.Equals("Ensembl", StringComparison.OrdinalIgnoreCase))
		        PC.LinkToEnsembl(PC.Position);
		}

		public void ClearSampleSelection() {
			if (SampleView != null)
				SampleView.ClearSampleSelection();
		}

		public void ClearIsoformsSelection() {
			if (Transcripts != null)
				foreach (var iso in Transcripts) {
					iso.IsSelected = false;
				}
		}

		void IntensityColorScaleChanged() {
			OnPropertyChanged("ColorMap");
		}

		public bool UseNormalizedSignals {
			get { return _useNormalizedSignals; }
			set {
				// Forwarded to SampleView before the equality check, so the sample view receives
				// the value even when this VM's value is unchanged.
				if (SampleView != null)
					SampleView.UseNormalizedSignals = value;

				if (_useNormalizedSignals == value) return;
				_useNormalizedSignals = value;
				OnPropertyChanged("UseNormalizedSignals");
			}
		}

		void LoadColumns() {			
			// Without a contrast, columns are looked up with a null contrast index and no
			// inversion.
			int? index = null;
			bool invert = false;
			if (CurrentContrast != null) {
				index = CurrentContrast.ContrastIndex;
				invert = CurrentContrast.Inverse;
			}

			var tracks = new List<PsrClusterTrackVM>();
			// These lists and the track list are parallel: entry i of each refers to subgroup i,
			// and UpdateProperties indexes them together. Entries may be null, which
			// UpdateProperties tolerates.
			_geneExpressedCols  = new List<ITableColumn<bool>>();
			_geneIntensityCols = new List<ITableColumn<float>>();
			if (CurrentContrast != null) {
				for (var i = 0; i < CurrentContrast.SubGroupCount; i++) {
					_geneExpressedCols.Add(_tcTable.TryGetColumn<bool> (new ColumnIdentifier(ColumnKeys_Analysis.Group_IsExpressed.FormatKey(i, false), index), invert));
					_geneIntensityCols.Add(_tcTable.TryGetColumn<float>(new ColumnIdentifier (ColumnKeys_Analysis.Group_Avg.FormatKey(i, false), index), invert));
					var track = new PsrClusterTrackVM(this, i, CurrentContrast.GetSubGroupName(i));
					// Single-group contrasts reuse the splicing-index scale colors: upper for
					// subgroup 0 and lower for subgroup 1. SIColorScaleChanged keeps them in sync.
					if (CurrentContrast.ContrastType == ContrastType.SingleGroup) {
						track.Color = i == 0 ? SIColorScale.UpperColor : SIColorScale.LowerColor;
					} else {
						track.Color = ResourceUtils.IndexToColor2(i);
					}
					tracks.Add(track);
				}
			}
			_geneFoldChangeCol = _tcTable.TryGetColumn<float>(new ColumnIdentifier("fold_change", index), invert);

			// The mode is captured before the tracks are replaced and then clamped. For example, a
			// stored mode of 2 with only 2 tracks (valid indexes 0 and 1) falls back to -1.
			int displayMode = CurrentDisplayMode;
			SignalTracks = tracks;

			try {
				if (displayMode >= SignalTracks.Count) displayMode = -1;
				CurrentDisplayMode = displayMode;
			} catch { }
		}

		void OnCurrentContrastChanged() {
			// Columns must be reloaded before sorting and UpdateProperties, because both read the
			// new contrast's data.
			LoadColumns();
			SortIsoforms();
			UpdateProperties();
			OnPropertyChanged("Group1Name", "Group2Name");
		}

		public string Group1Name {
			get { return CurrentContrast == null ? string.Empty : CurrentContrast.Group1Name; }
		}

		public string Group2Name {
			get { return CurrentContrast == null ? string.Empty : CurrentContrast.Group2Name; }
		}		
		
		void UpdateProperties() {
			// Without a contrast, tracks or cluster, existing tracks are blanked instead of
			// keeping values from the previous gene.
			if (CurrentContrast == null || SignalTracks == null || PC == null) {
				if (SignalTracks != null) {
					foreach (var track in SignalTracks) {
						track.Value = float.NaN;
						track.IsExpressed = false;
						track.Label = string.Empty;
					}
				}

				return;
			}
			
			var tcRowIndex = PC.TCRowIndex;
			float foldChange;
			// The splicing-index label includes the gene-level fold change only when that column
			// exists and has a value for this row.
			if (_geneFoldChangeCol != null && _geneFoldChangeCol.TryGetValue(tcRowIndex, out foldChange)) {
				SITrackLabel = string.Format("Splicing Index (Gene-Level Fold Change: {0})", TACLibrary.Utils.RoundFloatToString(foldChange));
			} else {
				SITrackLabel = "Splicing Index";
			}

			for (var i = 0; i < SignalTracks.Count; i++) {
				var track = SignalTracks[i];
				// Relies on LoadColumns having built one intensity column and one expressed column
				// per track.
				var intensityCol = _geneIntensityCols[i];
				var expressedCol = _geneExpressedCols[i];

				float intensity;
				if (intensityCol == null || !intensityCol.TryGetValue(tcRowIndex, out intensity))
					intensity = float.NaN;

				track.Value = intensity;
				// A missing expressed column, or the default from GetValue, counts as not
				// expressed.
				track.IsExpressed = expressedCol == null ? false : expressedCol.GetValue(tcRowIndex, false);
				track.Label = string.Format("{0} Signal (Gene-Level Signal: {1})", track.GroupName, TACLibrary.Utils.RoundFloatToString(intensity));
			}
		}

		public void Update(PsrClusterVM pc, List<Transcript> transcripts, List<GenomicPosition> truncatedRegions) {
			PC = pc;

			if (pc != null) {
				// A single dictionary is passed to every TranscriptVM constructor; its values are
				// the distinct exons that are grouped and numbered below.
				var totalExons = new Dictionary<string, ExonVM>();
				var transcriptVMs = new List<TranscriptVM>(transcripts.Count());
				foreach (var transcript in transcripts)
					transcriptVMs.Add(new TranscriptVM(transcript, PC, truncatedRegions, _transcriptDisplayMode, totalExons));
				Transcripts = transcriptVMs;

				// Exons are taken in position order, and each joins the first group containing an
				// exon it overlaps, or else starts a new group. For example, [10,20], [15,30] and
				// [40,50] form groups {[10,20],[15,30]} and {[40,50]}, labelled "1.a", "1.b" and
				// "2".
				var exonGroups = new List<List<ExonVM>>();
				foreach (var exon in totalExons.Values.OrderBy(e=>e.Position)) {
					var g = exonGroups.FirstOrDefault(g1 => g1.Any(e => e.Position.Overlaps(exon.Position)));
					if (g == null) {
						g = new List<ExonVM>();
						exonGroups.Add(g);
					}
					g.Add(exon);
				}

				// On the reverse strand, both the group order and the order within each group are
				// reversed, so numbering starts from the highest coordinate.
				if (pc.Strand == Strand.Reverse) {
					exonGroups.ForEach(g => g.Reverse());
					exonGroups.Reverse();
				}

				int i = 0;
				foreach (var group in exonGroups) {
					i++;
					if (group.Count == 1)
						group[0].IndexString = i.ToString();
					else {
						int j = 1;
						foreach (var e in group) {
							e.IndexString = i + "." + GetLetterFromNumber(j++);
						}
					}
				}

				// Each new cluster starts sorted with the highest scores first.
				SortDirection = ListSortDirection.Descending;
				SortIsoforms();
			} else {
				Transcripts = new List<TranscriptVM>(0);
			}

			UpdateProperties();

			// The sample view is refreshed after the tracks, and listeners are notified last, once
			// all data is in place.
			if (SampleView != null)
				SampleView.Update(PC);

			if (DataLoaded != null)
				DataLoaded(this, new DatabindableEventArgs(this));
		}

		void SIColorScaleChanged() {
			// Applies only to single-group contrasts with exactly two tracks, matching the colors
			// set in LoadColumns; PC.RefreshFlag is incremented after recoloring.
			if (CurrentContrast != null && CurrentContrast.ContrastType == ContrastType.SingleGroup && SignalTracks != null && SignalTracks.Count == 2) {
				SignalTracks[0].Color = SIColorScale.UpperColor;
				SignalTracks[1].Color = SIColorScale.LowerColor;
				if (PC != null)
					PC.RefreshFlag++;
			}

			OnPropertyChanged("ColorMap");
		}

		string _SITrackLabel;
		public string SITrackLabel {
			get { return _SITrackLabel; }
			private set { SetField(ref _SITrackLabel, value, "SITrackLabel"); }
		}
		
		/// <summary>
		/// Converts 1-based numbers to lowercase letters in bijective base 26: 1→"a", 26→"z",
		/// 27→"aa", 52→"az". For 52: mod 0 becomes 26 and pushes 'z', n becomes 2 then 1 for the
		/// borrow, and the next step pushes 'a'; popping the stack yields "az".
		/// </summary>
		static string GetLetterFromNumber(int number) {
			if (number <= 26)
				return ((char)(number + 96)).ToString();

			int n = number;
			var letters = new Stack<char>();
			while (n != 0) {
				int mod = n % 26;

				if (mod == 0)
					mod = 26;

				letters.Push((char)(mod + 96));

				n /= 26;
				if (mod == 26) n--;
			}

			return new string(letters.ToArray());
		}
		
		/// <summary>
		/// Finds genomic gaps between consecutive PSRs, in the order pc.Psrs yields them, that can
		/// be collapsed in the truncated view. PSRs of type UnknownTCID are ignored.
		/// </summary>
		public static List<GenomicPosition> CalculateTruncateRegions(PsrCluster pc, TranscriptCluster tc) {
			var truncateRegions = new List<GenomicPosition>();

			var psrs = new List<Psr>();
			foreach (var psr in pc.Psrs) {
				if (psr.Type != PsrType.UnknownTCID)
					psrs.Add(psr);
			}

			var psrCount = psrs.Count;
			// The gap threshold grows with PSR count and is capped at 30. For example, 35 PSRs
			// give 10 + 3*2 = 16, with a margin of 8 kept on each side.
			var addspace = 10 + (Math.Min(10, psrCount / 10) * 2);
			var positionspace = addspace / 2;
			if (psrCount > 0) {
				var prevPsr = psrs[0];
				for (int i = 1; i < psrs.Count; i++) {
                    var currPsr = psrs[i];
				    // Only gaps wider than addspace become candidates, each shrunk by
				    // positionspace at both ends.
				    if ((currPsr.Position.Start - prevPsr.Position.End) > addspace)
				        FindTruncateRegion(new GenomicPosition(prevPsr.Position.End + positionspace, currPsr.Position.Start - positionspace), tc.Transcripts, truncateRegions, addspace,
				            positionspace);

					prevPsr = currPsr;
				}
			}

			return truncateRegions;
		}

		/// <summary>
		/// Adds positionToTruncate to truncateRegions unless some transcript exon starts or ends
		/// inside it. In that case it recurses on the parts left and right of that exon, each
		/// shrunk by halfspace and kept only if wider than space.
		/// </summary>
		static void FindTruncateRegion(GenomicPosition positionToTruncate, IEnumerable<Transcript> transcripts, List<GenomicPosition> truncateRegions, long space, long halfspace) {
			Exon overlappingExon = null;
			foreach (var transcript in transcripts) {
				foreach (var exon in transcript.Exons) {
					// The first exon found, across transcripts in order, with its start or its end
					// inside the region is used.
					if ((exon.Position.Start >= positionToTruncate.Start && exon.Position.Start <= positionToTruncate.End)
						||
						(exon.Position.End >= positionToTruncate.Start && exon.Position.End <= positionToTruncate.End)) {
						overlappingExon = exon;
						break;
					}
				}

				if (overlappingExon != null)
					break;
			}

			// For example, region [100,200] with exon [140,150], space 16 and halfspace 8 recurses
			// on [108,132] (gap 40) and [158,192] (gap 50).
			if (overlappingExon != null) {
				if ((overlappingExon.Position.Start - positionToTruncate.Start) > space)
                    FindTruncateRegion(new GenomicPosition(positionToTruncate.Start + halfspace, overlappingExon.Position.Start - halfspace), transcripts, truncateRegions, space, halfspace);
				if ((positionToTruncate.End - overlappingExon.Position.End) > space)
                    FindTruncateRegion(new GenomicPosition(overlappingExon.Position.End + halfspace, positionToTruncate.End - halfspace), transcripts, truncateRegions, space, halfspace);
			} else {
				truncateRegions.Add(positionToTruncate);
			}
		}

		ListSortDirection _sortDirection = ListSortDirection.Descending;
		public ListSortDirection SortDirection {
			get { return _sortDirection; }
			set {
				if (_sortDirection == value) return;
				_sortDirection = value;
				OnPropertyChanged("SortDirection");
			}
		}

		public void SortIsoforms() {
			// Selected PSRs drive the score when any are selected; otherwise all of the cluster's
			// PSRs are used.
			if (PC == null) return;
			var psrs = new List<PsrVM>();
			foreach (var p in PC.Psrs) {
				if (p.IsSelected)
					psrs.Add(p);
			}
			if (psrs.Count == 0)
				psrs = new List<PsrVM>(PC.Psrs);

			if (psrs.Count > 0) {
				foreach (var transcript in Transcripts) {
					// Scores are stored on each TranscriptVM so the view can sort by the Score
					// property.
					transcript.Score = IsoformSorter.GetScore(transcript.Transcript, _pValueMode.Property, _pValueCutoff.Property, psrs);
				}
				// Transcripts that have an ID are sorted first, then by Score in the current
				// SortDirection.
				var collectionView = System.Windows.Data.CollectionViewSource.GetDefaultView(Transcripts) as System.Windows.Data.ListCollectionView;
				collectionView.SortDescriptions.Clear();
				collectionView.SortDescriptions.Add(new System.ComponentModel.SortDescription("HasID", System.ComponentModel.ListSortDirection.Descending));
				collectionView.SortDescriptions.Add(new System.ComponentModel.SortDescription("Score", SortDirection));
			}
		}

		public void RaiseDoubleClickEvent(ProbesetVM pvm) {
			if (pvm != null && ItemDoubleClicked != null)
				ItemDoubleClicked(pvm);
		}		

		/// <summary>
		/// Forwarded only when a cluster is loaded and a probeset is given.
		/// </summary>
		public void ZoomAndScrollToItem(ProbesetVM pvm) {
			if (PC != null && ZoomAndScrollToItemEvent != null && pvm != null)
				ZoomAndScrollToItemEvent(this, new DatabindableEventArgs(pvm));
		}

		/// <summary>
		/// Writes the same keys the constructor reads, so options persist across sessions;
		/// SampleView saves its own sub-config.
		/// </summary>
		public void Save() {
			if (SampleView != null) {
				SampleView.Save();
			}
			_settings.Set("GenomicView_ShowSamplesView", ShowSampleView);
			_settings.Set("GenomicView_UseNormalizedSignals", UseNormalizedSignals);
			_settings.Set("GenomicView_ShowJunction", ShowJunction);
			_settings.Set("GenomicView_EnableTooltip", EnableTooltip);
			_settings.Set("GenomicView_TranscriptDisplayMode", _transcriptDisplayMode.Property.ToString());
			_settings.Set("GenomicView_ViewMode", ViewMode.ToString());
			_settings.Set("GenomicView_DisplayMode", CurrentDisplayMode);
		}

		/// <summary>
		/// Transcripts are disposed only if not already disposed. Each handler attached in the
		/// constructor is detached, and its source is nulled, so repeated calls skip these steps.
		/// </summary>
		protected override void OnDispose() {
			if (!Disposed && _transcripts != null) {
				foreach (var transcriptVM in _transcripts) {
					transcriptVM.Dispose();
				}
			}

			if (SampleView != null) {
				SampleView.Dispose();
				SampleView = null;
			}
			
	        if (_pValueCutoff != null) {
                _pValueCutoff.PropertyChanged -= SortIsoforms;
                _pValueCutoff = null;
	        }
	        if (_pValueMode != null) {
                _pValueMode.PropertyChanged -= SortIsoforms;
                _pValueMode = null;
	        }
            if (_transcriptDisplayMode != null) {
                _transcriptDisplayMode.PropertyChanged -= SortIsoforms;
                _transcriptDisplayMode = null;
	        }
            if (SIColorScale != null) {
                SIColorScale.ColorScaleChanged -= SIColorScaleChanged;
                SIColorScale = null;
	        }
            if (IntensityColorScale != null) {
                IntensityColorScale.ColorScaleChanged -= IntensityColorScaleChanged;
                IntensityColorScale = null;
            }
			base.OnDispose();
		}
	}
}
