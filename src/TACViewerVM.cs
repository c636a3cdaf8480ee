/*
 * Window model for one analysis result file. Load opens the result, records it in the
 * recent-results list, builds and initializes the result views, and reactivates the view that was
 * current last time. The sample view's table and the contrast sample table are kept in matching
 * selection through SyncSelection, and the contrast chosen in ContrastSelection is pushed to the
 * contrast sample table. Each view's IsActiveChanged deactivates the previous CurrentView, so one
 * view is active at a time. OnDispose saves settings unless Crashed is set, unhooks the handlers,
 * disposes everything, and saves the result only if Load finished.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using TACLibrary;
using TACLibrary.Analysis;
using TACLibrary.Config;
using TACLibrary.Threshold;
using TACResources;
using TACResources.Table;
using TACResources.ViewModels;
using TACViewerLibrary.AltSplice;
using TACViewerLibrary.Sample;
using TACViewerLibrary.Summary;
using TACViewerLibrary.TC;

namespace TACViewerLibrary
{
	public class TACViewerVM : TACWindowVM
	{
		#region Properties

		private ResultViewVM _currentView;

		public ObservableCollection<ResultViewVM> ResultViews { get; private set; }

		public ResultViewVM CurrentView
		{
			get { return _currentView; }
			private set
			{
				_currentView = value;
				OnPropertyChanged("CurrentView");
			}
		}
        
        public ContrastSelectionVM ContrastSelection { get; private set; }
        public ContrastSampleTableVM ContrastSampleTable { get; private set; }
		public SampleResultVM SampleView { get; private set; }

		/// <summary>
		/// When true, OnDispose skips saving the view index, the views, the contrast table and the
		/// contrast selection.
		/// </summary>
		public bool Crashed { get; set; }

		#endregion

		private TACResult _tacResult;
		/// <summary>
		/// Set only as the last step of Load. OnDispose saves the result file only when it is true.
		/// </summary>
		private bool _loaded;
		/// <summary>
		/// Re-entrancy guard for SyncSelection. Selecting rows in the target table raises that
		/// table's SelectionChanged, which would otherwise sync straight back to the source table.
		/// </summary>
		private bool _ignoreTableSelectionChanged;

		public TACViewerVM()
			: base("TACViewer", new Size(1000.0, 700.0))
		{
			ResultViews = new ObservableCollection<ResultViewVM>();
			DisposeOnClosed = true;
		}

		public void Load(string filePath)
		{
			using (DialogService.Instance.Begin(canCancel: false))
			{
				_tacResult = new TACResult(filePath);

				// Update the recent Analysis results list in app settings
				ConfigService.Instance.AddToRecentAnalysisResults(_tacResult.FilePath, _tacResult.DateCreated, _tacResult.ArrayType, Utils.GetAnalysisTypeName(_tacResult.AnalysisType), _tacResult.FactorNames);

				// Load in the 4 possible result views:
				// (1) Sample View (default tab, always visible)
				// (2) Gene View
				// (3) AltSplice View (optional tab, may not be present)
				// (4) Summary View

				// (1) Sample View
				SampleThresholdTable sampleThresholdTable = new SampleThresholdTable(_tacResult.ConfigVersion, _tacResult.TableManager.GetTableAccessor("sample_table"));
				// SampleView is always built and added first, so it sits at index 0 of
				// ResultViews.
				SampleView = new SampleResultVM(_tacResult, sampleThresholdTable, _tacResult.Settings.GetSubConfig("SampleViewSubConfig"));
				SampleView.SampleTableTab.Table.Collection.SelectionChanged += MainSampleTable_SelectionChanged;
				ResultViews.Add(SampleView);

				// The contrast-based views are built only when the result has both a tc_table and
				// a contrast matrix. Otherwise ContrastSelection and ContrastSampleTable stay
				// null, and the selection handlers check for that.
				if (_tacResult.TableManager.Tables.Any(c => c.TableName == "tc_table") && _tacResult.ContrastMatrix != null)
				{
					ContrastMatrix contrastMatrix = _tacResult.ContrastMatrix;

					ContrastSelection = new ContrastSelectionVM(contrastMatrix.Contrasts, _tacResult.Settings);
                    ContrastSelection.CurrentContrastChanged += ContrastSelection_CurrentContrastChanged;

                    // The contrast table starts on the selection's current contrast. It is
                    // initialized before the gene and alt-splice views receive it.
                    ContrastSampleTable = new ContrastSampleTableVM(_tacResult, sampleThresholdTable, _tacResult.TableManager.GetTableAccessor("sample_table"), _tacResult.ArrayType, _tacResult.Settings.GetSubConfig("ContrastSampleTableSubConfig"), ContrastSelection.CurrentContrast, ContrastSelection.AllContrasts);
					ContrastSampleTable.Initialize();
					ContrastSampleTable.Collection.SelectionChanged += ContrastSampleTable_SelectionChanged;

                    // (4) Summary View
                    ResultViews.Add(new SummaryResultVM(_tacResult, _tacResult.Settings.GetSubConfig("SummaryViewSubConfig")));

					// (2) Gene View
					ResultViews.Add(new GeneResultVM(_tacResult, _tacResult.Settings.GetSubConfig("GeneViewSubConfig"), ContrastSelection, ContrastSampleTable));

					// (3) AltSplice View
					if (_tacResult.TableManager.Tables.Any(t => t.TableName == "pj_table"))
						ResultViews.Add(new AltSpliceResultVM(_tacResult, _tacResult.Settings.GetSubConfig("AltSpliceViewSubConfig"), ContrastSelection, ContrastSampleTable));
				}

				// This view is added after any contrast views. For a text result without a
				// tc_table, ResultViews is just the sample view and this view.
				if (_tacResult.AnalysisType == AnalysisType.Text)
					ResultViews.Add(new TextFileResult.TextFileResultVM(_tacResult, _tacResult.Settings.GetSubConfig("TextViewSubConfig")));

				// Initialize the result views (AFTER instatiating all of the views)
				foreach (ResultViewVM view in ResultViews)
					view.Initialize();

				// Load up the last focused result view from before
				int lastIndex = _tacResult.Settings.Get("SelectedResultViewIndex", -1);
				// The saved index is used only when it falls within the views built this time. For
				// example, a stored 3 with only two views falls back to index 0, the sample view.
				CurrentView = lastIndex >= 0 && lastIndex < ResultViews.Count ? ResultViews[lastIndex] : ResultViews.FirstOrDefault();

				if (CurrentView != null)
					CurrentView.IsActive = true;

				// Handlers are attached after the first view has been activated, so that
				// activation does not pass through OnViewIsActiveChanged.
				foreach (ResultViewVM view in ResultViews)
					view.IsActiveChanged += OnViewIsActiveChanged;
				_loaded = true;
			}
		}
        
        /// <summary>
        /// Both handlers return unless the sample table and the contrast table both exist. They
        /// differ only in which table is the source and which is the target.
        /// </summary>
        private void ContrastSampleTable_SelectionChanged( object sender, EventArgs e )
		{
			if ( Disposed || SampleView == null || SampleView.SampleTableTab == null || SampleView.SampleTableTab.Table == null || ContrastSampleTable == null )
				return;

			SyncSelection( ContrastSampleTable, SampleView.SampleTableTab.Table );
		}

		private void MainSampleTable_SelectionChanged(object sender, EventArgs e)
		{
			if (Disposed || SampleView == null || SampleView.SampleTableTab == null || SampleView.SampleTableTab.Table == null || ContrastSampleTable == null)
				return;

			SyncSelection(SampleView.SampleTableTab.Table, ContrastSampleTable);
		}

        /// <summary>
        /// Copies table1's selection into table2 by finding each row's RowIndex with FindRow and
        /// dropping rows that have no match. If nothing matches, table2's selection is cleared
        /// rather than left as it was. The guard stays set for the whole copy, so the
        /// SelectionChanged raised by table2 returns at once.
        /// </summary>
        private void SyncSelection(TableVM table1, TableVM table2)
		{
			if (_ignoreTableSelectionChanged)
				return;

			_ignoreTableSelectionChanged = true;

			// select the same rows in the other tab
			var selectedRows = table1.Collection.SelectedRows;
			System.Collections.Generic.List<RowVM> selectedRows2 = new System.Collections.Generic.List<RowVM>(selectedRows.Count);
			foreach (RowVM row in selectedRows)
			{
				RowVM row2 = table2.FindRow(row.RowIndex);
				if (row2 != null)
					selectedRows2.Add(row2);
			}

			if (selectedRows2.Count > 0)
			{
				table2.Collection.Select(selectedRows2);
				table2.ScrollToSelection();
			}
			else
			{
				table2.Collection.ClearSelection();
			}

			_ignoreTableSelectionChanged = false;
		}

        /// <summary>
        /// Both arguments are ignored; the value is read from ContrastSelection instead.
        /// </summary>
        private void ContrastSelection_CurrentContrastChanged(ContrastVM arg1, ContrastVM arg2) {
            if (ContrastSampleTable != null && ContrastSelection != null) {
                ContrastSampleTable.CurrentContrast = ContrastSelection.CurrentContrast;
            }

        }

		/// <summary>
		/// Only a view that becomes active changes CurrentView. Switching the old view off raises
		/// its own IsActiveChanged, and this handler ignores that event because IsActive is then
		/// false.
		/// </summary>
		private void OnViewIsActiveChanged(ResultViewVM view)
		{
			if (view.IsActive)
			{
				if (CurrentView != null)
					CurrentView.IsActive = false;
				CurrentView = view;
			}
		}

		#region CreateNewView

		protected override FrameworkElement CreateNewView()
		{
			return new TACViewerView();
		}

		#endregion

		#region OnDispose

		/// <summary>
		/// Each part is saved before it is disposed: the view index and view settings before the
		/// views, and each contrast object just before its own disposal. An exception is logged and
		/// swallowed, and base.OnDispose is then skipped.
		/// </summary>
		protected override void OnDispose()
		{
			try
			{
				if (ResultViews != null)
				{
					// Store the currently focused result view for next time
					// NOTE: If a crash occured, we do not want to save this stuff, and simply go to the Saved-In-Last-Session data stuff that was saved last time
					if (!Crashed)
					{
						// The index is taken while ResultViews still holds every view. Load reads
						// it back as SelectedResultViewIndex.
						_tacResult.Settings.Set("SelectedResultViewIndex", CurrentView != null ? ResultViews.IndexOf(CurrentView) : -1);
						foreach (ResultViewVM view in ResultViews)
							view.Save();
					}
					if (SampleView != null && SampleView.SampleTableTab != null && SampleView.SampleTableTab.Table != null)
						SampleView.SampleTableTab.Table.Collection.SelectionChanged -= MainSampleTable_SelectionChanged;

					foreach (ResultViewVM view in ResultViews)
					{
						view.IsActiveChanged -= OnViewIsActiveChanged;
						view.Dispose();
					}

					if (ContrastSampleTable != null)
					{
						if (!Crashed)
							ContrastSampleTable.Save();
						ContrastSampleTable.Collection.SelectionChanged -= ContrastSampleTable_SelectionChanged;
						ContrastSampleTable.Dispose();
						ContrastSampleTable = null;
					}
					if (ContrastSelection != null)
					{
						if (!Crashed)
							ContrastSelection.Save();
                        ContrastSelection.CurrentContrastChanged -= ContrastSelection_CurrentContrastChanged;
                        ContrastSelection.Dispose();
						ContrastSelection = null;
					}
					if (_tacResult != null)
					{
						// The result is saved even after a crash; only the view and contrast
						// settings above are skipped. A result whose load failed is left as it was.
						if (_loaded)
							_tacResult.Save();
						_tacResult.Dispose();
					}

					ResultViews = null;
				}
				base.OnDispose();
			}
			catch (Exception e)
			{
				Logger.Log("An error occurred while Diposing TACViewer: " + e.Message);
				Logger.LogException(e);
			}
		}

		#endregion
	}
}
