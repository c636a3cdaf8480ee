/*
 * Ties the subrow table to a genomic drawing of the current parent row's cluster and transcripts.
 * On each TCChanged, PJTable_TCChanged reads the splicing structure for the trimmed parent ID,
 * sorts it, computes truncate regions, builds a PsrClusterVM with gene information, rescales both
 * color scales and updates GenomicView. Selection flows both ways between table rows and cluster
 * items, with _ignoreSelectionChanged keeping each handler from reacting to the echo of the other.
 * Color scale settings are read from and written back to the viewer settings, and OnDispose
 * detaches every table handler.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using TACLibrary;
using TACLibrary.Analysis;
using TACLibrary.Config;
using TACLibrary.Table;
using TACResources;
using TACResources.ColorScale;
using TACResources.Table;
using TACViewerLibrary.AltSplice;
using TACViewerLibrary.AltSplice.GenomicView;
using TACViewerLibrary.Sample;

namespace TACViewerLibrary.AltSplice
{
	public class AltSpliceVisualizationTabVM : ResultTabVM
	{
		private ViewerSetting _settings;
		private PsrClusterVM _pc;
		private readonly SplicingStructureReader _structureReader;
		/// <summary>
		/// Set to true around each selection sync, so the selection event that sync triggers
		/// returns early instead of syncing back.
		/// </summary>
		private bool _ignoreSelectionChanged;
		/// <summary>
		/// These columns may be null when the parent table lacks them; lookups then fall back to
		/// null values.
		/// </summary>
		private readonly ITableColumn<string> _geneSymbolCol;
		private readonly ITableColumn<string> _chrCol;
		private readonly ITableColumn<string> _descriptionCol;
		private readonly ITableColumn<string> _groupCol;
		private readonly TACResult _result;
		private ContrastVM _currentContrast;

		public AltSpliceTableVM PJTable { get; private set; }
		public GenomicVM GenomicView { get; private set; }
		public PValueOptionVM PValueOption { get; private set; }

		public FloatColorScaleVM IntensityColorScale { get; private set; }

		public FloatColorScaleVM SIColorScale { get; private set; }

		public PsrClusterVM PC
		{
			get { return _pc; }
			private set
			{
				// Unsubscribes from the old cluster before subscribing to the new one, so a
				// replaced cluster no longer drives table selection.
				if (_pc != null)
					_pc.SelectionChanged -= PC_SelectionChanged;
				_pc = value;
				if (_pc != null)
					_pc.SelectionChanged += PC_SelectionChanged;

				OnPropertyChanged(nameof(PC));
				OnPropertyChanged("GeneInfos");
			}
		}

		public AltSpliceVisualizationTabVM(TACResult result, ContrastVM currentContrast,
			AltSpliceTableVM pjTable, ITableAccessor tcTableAccessor, ITableAccessor pjTableAccessor,
			ViewerSetting settings, ContrastSampleTableVM sampleTable, SplicingStructureReader structureReader) : base("Alt-Splice Visualization")
		{
			_result = result;
			_currentContrast = currentContrast;

			PJTable = pjTable;
			PJTable.TCChanged += PJTable_TCChanged;
			PJTable.Collection.SelectionChanged += PJTable_SelectionChanged;
			PJTable.Collection.CollectionChanged += PJTable_CollectionChanged;
			PJTable.RowOpened += OnPJTableRowOpened;
			
			_settings = settings;

			IntensityColorScale = new FloatColorScaleVM(ResourceUtils.ALT_SPLICE_SIGNAL_BLUE, System.Windows.Media.Colors.White, System.Windows.Media.Colors.Yellow, 0.5f, false, false, false, 5, 8, 5, 8);
			// Saved settings override the defaults given to the constructor; OnSave writes back
			// under the same key.
			IntensityColorScale.ApplySettings(_settings.Get<string>("Visualization_IntensityColorScale"));

			SIColorScale = new FloatColorScaleVM(System.Windows.Media.Colors.Red, System.Windows.Media.Colors.White, System.Windows.Media.Colors.Green, 0.5f, false, true, false, 
				-4, 4, -4, 4, true);
			SIColorScale.ApplySettings(_settings.Get<string>("Visualization_SIColorScale"));

			// The same type and cutoff instances, starting at ANOVA and 0.05, go to both
			// PValueOption and GenomicView.
			var pValueType = new ViewProperty<PValueType>(PValueType.ANOVA);
			var pValueCutoff = new ViewProperty<float>(0.05f);
			PValueOption = new PValueOptionVM(pValueType, pValueCutoff);

			GenomicView = new GenomicVM(result, CurrentContrast, tcTableAccessor, pjTableAccessor, SIColorScale, IntensityColorScale, pValueType, pValueCutoff
				, settings.GetSubConfig("AltSpliceGenomicViewSubConfig"), sampleTable, PJTable);
			_structureReader = structureReader;
			_geneSymbolCol = tcTableAccessor.TryGetColumn<string>(new ColumnIdentifier("GeneSymbol"));
			_chrCol = tcTableAccessor.TryGetColumn<string>(new ColumnIdentifier("Chromosome"));
			_descriptionCol = tcTableAccessor.TryGetColumn<string>(new ColumnIdentifier("Description"));
			_groupCol = tcTableAccessor.TryGetColumn<string>(new ColumnIdentifier("Group"));
			// Builds the visualization for the table's initial parent; this runs last because the
			// handler uses GenomicView and the gene info columns.
			PJTable_TCChanged(null, EventArgs.Empty);
		}
		
		public ContrastVM CurrentContrast
		{
			get { return _currentContrast; }
			// Pushes the new contrast into the cluster and the genomic view, then recomputes the
			// automatic color ranges.
			set
			{
				_currentContrast = value;
				OnPropertyChanged("CurrentContrast");

				if (PC != null)
				{
					PC.CurrentContrast = CurrentContrast;
				}

				if (GenomicView != null)
				{
					GenomicView.CurrentContrast = CurrentContrast;
				}

				UpdateColorAutoScale();
			}
		}

		private void OnPJTableRowOpened(RowVM row, RowOpenAction action)
		{
			ZoomTo(row);
		}

		public void ZoomTo(RowVM row)
		{
			if (row == null || PC == null)
				return;

			ProbesetVM selectedItem = null;
			// Searches PSRs first and then junctions for the first item with data whose Row is
			// this row; if none matches, null is passed on.
			foreach (var item in GetCombinedEnumerable<ProbesetVM>(PC.Psrs, PC.Junctions))
			{
				if (item.HasData && item.Row == row)
				{
					selectedItem = item;
					break;
				}
			}

			GenomicView.ZoomAndScrollToItem(selectedItem);
		}

		private IEnumerable<T> GetCombinedEnumerable<T>(IEnumerable<T> list1, IEnumerable<T> list2)
		{
			// Yields lazily: all of list1, then all of list2.
			foreach (var item in list1)
				yield return item;
			foreach (var item in list2)
				yield return item;
		}

		private void PJTable_SelectionChanged(object sender, EventArgs e)
		{
			if (_ignoreSelectionChanged || PJTable == null)
				return;

			_ignoreSelectionChanged = true;

			SyncTableSelectionToVisualization();

			_ignoreSelectionChanged = false;
		}

		private void SyncTableSelectionToVisualization()
		{
			if (PC == null) return;

			// Collects cluster items whose table row is selected; an empty result clears the
			// cluster selection instead.
			var list = new List<ProbesetVM>(PC.Psrs.Where(p => p.HasData && p.Row.IsSelected));
			list.AddRange(PC.Junctions.Where(j => j.HasData && j.Row.IsSelected));

			if (list.Count > 0)
				PC.Select(list);
			else
				PC.ClearSelection();
		}

		public string CurrentTCID
		{
			get
			{
				if (PJTable == null || PJTable.CurrentTC == null)
					return null;

				return PJTable.CurrentTC.ID;
			}
		}
		private void PJTable_TCChanged(object sender, EventArgs e)
		{
			if (Disposed || PJTable == null)
				return;

			try
			{
				var tc = PJTable.CurrentTC;
				// A null parent and a missing structure are both handled the same way: the cluster
				// and the genomic view are cleared, and the finally block still notifies
				// CurrentTCID.
				if (tc == null)
				{
					PC = null;
					GenomicView.Update(null, null, null);
					return;
				}

				var structure = _structureReader.GetStructure(Utils.GetTrimmedID(tc.ID));
				if (structure == null)
				{
					PC = null;
					GenomicView.Update(null, null, null);
					return;
				}

				// Sorting comes before CalculateTruncateRegions and the cluster and genomic view
				// are built, so all of them receive the sorted lists.
				structure.PC.Psrs.Sort();

				foreach (var t in structure.TC.Transcripts)
					t.Exons.Sort();

				var truncateRegions = GenomicVM.CalculateTruncateRegions(structure.PC, structure.TC);

				string gene;
				// Each optional column yields null when it is absent or has no value for this row.
				if (_geneSymbolCol == null || !_geneSymbolCol.TryGetValue(tc.RowIndex, out gene))
					gene = null;
				string chr;
				if (_chrCol == null || !_chrCol.TryGetValue(tc.RowIndex, out chr))
					chr = null;
				string desc;
				if (_descriptionCol == null || !_descriptionCol.TryGetValue(tc.RowIndex, out desc))
					desc = null;
				string grp;
				if (_groupCol == null || !_groupCol.TryGetValue(tc.RowIndex, out grp))
					grp = null;
				var info = new GeneInfo(tc.ID, tc.RowIndex, structure.PC.Position, structure.PC.Strand, chr, _result.GenomeVersion, gene, desc, grp);

				PC = new PsrClusterVM(structure.PC, info, PJTable, truncateRegions, CurrentContrast, _result);

				UpdateColorAutoScale();

				GenomicView.Update(PC, structure.TC.Transcripts, truncateRegions);

				// Copies the table's existing selection into the new cluster while guarded, so the
				// cluster's own selection event does not push it back.
				_ignoreSelectionChanged = true;
				SyncTableSelectionToVisualization();
				_ignoreSelectionChanged = false;
			}
			finally
			{
				OnPropertyChanged(nameof(CurrentTCID));
			}
		}

		private void PC_SelectionChanged()
		{
			if (_ignoreSelectionChanged || PJTable == null || PC == null)
				return;

			_ignoreSelectionChanged = true;
			var rows = new List<RowVM>();
			foreach (var p in PC.SelectedItems)
			{
				// Only items with data map to table rows; when exactly one row is selected, the
				// table also scrolls to it.
				if (p.HasData)
					rows.Add(p.Row);
			}

			if (rows.Count > 0)
			{
				PJTable.Collection.Select(rows);
				if (rows.Count == 1)
					PJTable.RowToScrollTo = rows[0];
			}
			else
			{
				PJTable.Collection.ClearSelection();
			}

			_ignoreSelectionChanged = false;
		}

		private void PJTable_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			// Bumps the cluster's RefreshFlag counter on every change to the table collection.
			if (PC != null)
				PC.RefreshFlag++;
		}

		private void UpdateColorAutoScale()
		{
			if (PC == null)
				return;

			// The bounds start at the opposite extremes and stay there unless an expressed item
			// with data has a non-NaN value, in which case that scale is left unchanged.
			var minSI = float.MaxValue;
			var maxSI = float.MinValue;

			var minVal = float.MaxValue;
			var maxVal = float.MinValue;

			foreach (var x in Enumerable.Concat<ProbesetVM>(PC.Psrs, PC.Junctions))
			{
				// We only consider displayed probesets/psrs
				if (x.HasData && x.IsExpressedInAtleastOneCondition)
				{
					if (!float.IsNaN(x.SplicingIndex))
					{
						minSI = Math.Min(x.SplicingIndex, minSI);
						maxSI = Math.Max(x.SplicingIndex, maxSI);
					}

					if (x.Signals != null)
					{
						foreach (var s in x.Signals)
						{
							if (!float.IsNaN(s))
							{
								maxVal = Math.Max(s, maxVal);
								minVal = Math.Min(s, minVal);
							}
						}
					}
				}
			}

			if (minSI != float.MaxValue && maxSI != float.MinValue)
			{
				// Makes the SI scale symmetric around zero; for example, min -1.2 and max 3.456
				// give 3.456, which is rounded to 3.46 because it is above 2, so the scale runs
				// from -3.46 to 3.46.
				float val = Math.Max(Math.Abs(minSI), Math.Abs(maxSI));
				if (val > 2)
					val = (float)Math.Round(val, 2);
				SIColorScale.UpdateAutoMinAndMax(-val, val);
			}

			if (minVal != float.MaxValue && maxVal != float.MinValue)
			{
				// Rounded to whole numbers; for example, signals from 4.6 to 11.3 give an
				// automatic range of 5 to 11.
				IntensityColorScale.UpdateAutoMinAndMax((float)Math.Round(minVal), (float)Math.Round(maxVal));
			}
		}

		protected override System.Windows.FrameworkElement CreateNewView()
		{
			return new AltSpliceTabView();
		}

		protected override void OnSave()
		{
			// Saves the table, both color scales under the keys the constructor reads, and the
			// genomic view, then the base state.
			PJTable.Save();
			_settings.Set("Visualization_SIColorScale", SIColorScale.GetSettingString());
			_settings.Set("Visualization_IntensityColorScale", IntensityColorScale.GetSettingString());

			GenomicView.Save();

			base.OnSave();
		}

		protected override void OnDispose()
		{
			if (GenomicView != null)
			{
				GenomicView.Dispose();
				GenomicView = null;
			}

			if (PJTable != null)
			{
				// Removes all four handlers added in the constructor; nulling PJTable makes any
				// later handler call return at its guard.
				PJTable.TCChanged -= PJTable_TCChanged;
				PJTable.Collection.SelectionChanged -= PJTable_SelectionChanged;
				PJTable.Collection.CollectionChanged -= PJTable_CollectionChanged;
				PJTable.RowOpened -= OnPJTableRowOpened;
				PJTable = null;
			}

			base.OnDispose();
		}
	}
}
