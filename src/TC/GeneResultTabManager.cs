/*
 * Builds, updates, saves and tears down the gene-level comparison tabs: a table over the
 * "tc_table" accessor plus plots and detail tabs that are created only when the result data
 * supports them. LoadTabs creates the table first and hands it to every other tab, so it must
 * exist before any plot; later calls reuse existing objects and only change the current contrast.
 * An optional interaction-network tab is opened from a user-picked file, or from a path that
 * SaveTabs stores relative to the result file, and removing it clears that saved path. The file
 * also defines boolean columns computed per row from several expressed-flag columns combined with
 * AND or OR.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Windows;
using TACViewerLibrary.Graph.ChrSummary;
using TACViewerLibrary.Graph.ClusteringPlot;
using TACViewerLibrary.Graph.ProbesetDetail;
using TACViewerLibrary.Graph.ScatterPlot;
using TACViewerLibrary.Graph.WikiPathways;
using TACResources;
using TACResources.Table;
using TACResources.ViewModels;
using TACLibrary;
using TACViewerLibrary.Export;
using TACViewerLibrary.TargetMapping;
using TACViewerLibrary.Summary;

namespace TACViewerLibrary.TC
{
	/// <summary>
	/// Each tab property stays null until LoadTabs creates it; DisposeTabs releases and nulls all
	/// of them, while UnloadTabs keeps Table, TableTab and WikiPathwaysPlot for reuse.
	/// </summary>
	public class GeneResultTabManager : ResultTabManager
	{
		#region Properties
		public TCTableVM Table { get; private set; }
		public TCTableTabVM TableTab { get; private set; }
		public WikiPathwaysGraphVM WikiPathwaysPlot { get; private set; }
		public SignalScatterPlotVM ScatterPlot { get; private set; }
		public FCScatterPlotVM FCScatterPlot { get; private set; }
		public FCVolcanoPlotVM FCVolcanoPlot { get; private set; }
		public ClusteringPlotVM ClusterPlot { get; private set; }
		public ChrSummaryGraphVM ChrSummaryPlot { get; private set; }
        public GeneSummaryTabVM SummaryTab { get; private set; }
        public TargetMappingVM TargetMapping { get; private set; }
        public ProbesetDetailTabVM ProbesetDetailTab { get; private set; }

		/// <summary>
		/// Supplied by the caller and never disposed here; its Table feeds clustering, probeset
		/// detail and the sample-signal exports.
		/// </summary>
		protected Sample.ContrastSampleTableTabVM SampleTableTab { get; private set; }
		#endregion

		#region Constructor
		/// <summary>
		/// Creates a new instance of the GeneResultTabManager class.
		/// </summary>
		/// <param name="tacResult"></param>
		/// <param name="settings"></param>
		/// <param name="tabCollection"></param>
		/// <param name="sampleTableTab"></param>
		public GeneResultTabManager(TACLibrary.TACResult tacResult, TACLibrary.Config.ViewerSetting settings, SplitTabCollectionVM tabCollection, Sample.ContrastSampleTableTabVM sampleTableTab)
			: base(tacResult, settings, tabCollection)
		{
			SampleTableTab = sampleTableTab;
		}
		#endregion

		#region Methods
		/// <summary>
		/// Before the first LoadTabs, Table is null, so only the visibility update runs, and it
		/// returns at once.
		/// </summary>
		public override void UpdateCurrentContrast(ContrastVM contrast)
		{
            if (Table != null)
			    Table.CurrentContrast = contrast;

			UpdateScatterPlotVisibility();
		}
		/// <summary>
		/// Registered as the "Export AED" command on the table; does nothing once the table is
		/// gone.
		/// </summary>
		private void ExportAED()
		{
			if (Table != null)
				AEDExporter.Export(_tacResult, Table);
		}
		/// <summary>
		/// Static so callers can pass any table; a null sampleTableTab gives the exporter a null
		/// sample table rather than throwing.
		/// </summary>
		public static void ExportSampleSignals(TableVM table, TACResult tacResult, Sample.ContrastSampleTableTabVM sampleTableTab)
		{
			if (table == null)
				return;

			TableExporter.Export(table, tacResult, sampleTableTab?.Table, false, false, false, ExportColumnOption.SampleSignalsOnly, false, false, false, false, false);
		}
		public static void ExportAdvance(TableVM table, TACResult tacResult, Sample.ContrastSampleTableTabVM sampleTableTab)
		{
			if (table == null)
				return;

			// The first two dialog arguments are true only when the result has a sample reader,
			// the second also needing that reader to report DABG data.
			using (var dialog = new ExportDialogVM(tacResult.SampleReader != null, tacResult.SampleReader != null && tacResult.SampleReader.HasDABG, false))
			{
				bool? dres = dialog.ShowDialog();
				// A null result (dialog closed) and false both count as cancel.
				if (dres != true)
					return;

				TableExporter.Export(table, tacResult, sampleTableTab?.Table, dialog.SelectionOnly, dialog.AllRows, dialog.AllColumns, dialog.ColumnOption, dialog.IncludeDabg, dialog.IncludeAllSamples, false, dialog.IncludeAllPrecision, false);
			}
		}
        /// <summary>
        /// Passed as a factory to Table.CustomButtons, so each call returns a new button wired to
        /// the file picker.
        /// </summary>
        private FrameworkElement GetInteractionNetworkButton()
        {
            return new Button
            {
                Content = "miRNA Interaction",
                Command = new GenericCommand(SelectInteractionNetwork),
                Margin = new System.Windows.Thickness(5, 4, 0, 0),
                Height = 20,
                VerticalAlignment = VerticalAlignment.Center
            };
        }
        /// <summary>
        /// Asks for a .tacx file; on a successful load the new tab is added, activated and watched
        /// for removal.
        /// </summary>
        private void SelectInteractionNetwork()
        {
            string filePath;
            if (!DialogService.Instance.ShowOpenFileDialog(string.Format("TAC Result File (*{0})|*{0}||", ".tacx"), ".tacx", null, out filePath))
                return;

            if (OpenInteractionNetwork(filePath, true))
            {
                _tabCollection.AllTabs.Add(TargetMapping);
                _tabCollection.ActiveTab(TargetMapping);
                // Without this subscription, a user closing the tab would leave it undisposed and
                // its saved path in the settings.
                TargetMapping.OnRemoved += TargetMapping_OnRemoved;
            }
        }
        /// <summary>
        /// Returns false with no table. Any existing interaction tab is removed first, so at most
        /// one is held; on failure the partly built one is disposed and TargetMapping ends null.
        /// </summary>
        private bool OpenInteractionNetwork(string filePath, bool showError)
        {
            if (Table == null)
                return false;

            UnloadTargetMapping();

            try
            {
                // Settings come from the "InteractionSubConfig" sub-config; CanRemove lets the
                // user close the tab.
                TargetMapping = new TargetMappingVM(_tacResult, _settings.GetSubConfig("InteractionSubConfig")) { TabIndex = 1, CanRemove = true };
                TargetMapping.Load(Table, filePath);
                return true;
            }
            catch (Exception ex)
            {
                if (showError)
                    DialogService.Instance.ShowException(ex, "Interaction Network", ex.Message);

                // If the constructor threw, TargetMapping is already null from
                // UnloadTargetMapping; if Load threw, it holds the new, partly loaded object.
                if (TargetMapping != null)
                {
                    TargetMapping.Dispose();
                    TargetMapping = null;
                }
            }
            return false;
        }
        /// <summary>
        /// Runs when the user removes the tab: detaches, disposes, and deletes the saved path and
        /// sub-config so the next LoadTabs does not reopen it.
        /// </summary>
        void TargetMapping_OnRemoved(object sender, EventArgs e)
        {
            if (TargetMapping != null)
            {
                TargetMapping.OnRemoved -= TargetMapping_OnRemoved;
                TargetMapping.Dispose();
                TargetMapping = null;
            }
            _settings.Remove("Interaction_RelativePath");
            _settings.RemoveSubConfig("InteractionSubConfig");
        }
        /// <summary>
        /// Removes the current interaction tab from view and drops the reference before a new one
        /// is created.
        /// </summary>
        private void UnloadTargetMapping()
        {
            if (TargetMapping != null)
            {
                TargetMapping.RemoveTab();
                TargetMapping = null;
            }
        }

        /// <summary>
        /// Saves every tab, then the table, then records where the interaction network file is, if
        /// one is loaded.
        /// </summary>
        public override void SaveTabs()
        {
            SaveTab(ProbesetDetailTab, TableTab, SummaryTab, ScatterPlot, FCScatterPlot, FCVolcanoPlot, ClusterPlot, WikiPathwaysPlot, ChrSummaryPlot);
            if (Table != null)
                Table.Save();

            if (TargetMapping != null && !TargetMapping.Disposed && !string.IsNullOrEmpty(TargetMapping.TargetTACFilePath))
            {
                // Example: result C:\data\a.tacx and target C:\data\net\b.tacx give the relative
                // URI "net/b.tacx"; characters such as spaces are escaped, which is why LoadTabs
                // unescapes it.
                Uri uri1 = new Uri(_tacResult.FilePath);
                Uri uri2 = new Uri(TargetMapping.TargetTACFilePath);
                Uri relativeUri = uri1.MakeRelativeUri(uri2);
                _settings.Set("Interaction_RelativePath", relativeUri.ToString());
                TargetMapping.Save();
            }
        }

		/// <summary>
		/// Releases everything this manager created; the table goes last because every other tab
		/// was built on it.
		/// </summary>
		public override void DisposeTabs()
		{
			if (ProbesetDetailTab != null) { ProbesetDetailTab.Dispose(); ProbesetDetailTab = null; }
            if (TargetMapping != null)
            {
                // Detached before Dispose so this teardown does not run the handler that deletes
                // the saved interaction settings.
                TargetMapping.OnRemoved -= TargetMapping_OnRemoved;
                TargetMapping.Dispose();
                TargetMapping = null;
            }
			if (FCVolcanoPlot != null) { FCVolcanoPlot.Dispose(); FCVolcanoPlot = null; }
			if (FCScatterPlot != null) { FCScatterPlot.Dispose(); FCScatterPlot = null; }
			if (ScatterPlot != null) { ScatterPlot.Dispose(); ScatterPlot = null; }
			if (ClusterPlot != null) { ClusterPlot.Dispose(); ClusterPlot = null; }
			if (WikiPathwaysPlot != null) { WikiPathwaysPlot.Dispose(); WikiPathwaysPlot = null; }
			if (ChrSummaryPlot != null) { ChrSummaryPlot.Dispose(); ChrSummaryPlot = null; }
			if (SummaryTab != null) { SummaryTab.Dispose(); SummaryTab = null; }
			if (TableTab != null) { TableTab.Dispose(); TableTab = null; }
            if (Table != null) { Table.Dispose(); Table = null; }
		}
		/// <summary>
		/// Shows exactly one of the two scatter plots: the fold-change plot for a fold-change
		/// contrast, the signal plot otherwise. Either plot may be null and is then skipped.
		/// </summary>
		private void UpdateScatterPlotVisibility()
		{
			if (Table == null || Table.Disposed || Table.CurrentContrast == null)
				return;

			if (Table.CurrentContrast.ContrastType == TACLibrary.Analysis.ContrastType.FoldChange)
			{
				// Captured before IsHidden changes. Example: the signal plot is docked, active and
				// visible when a fold-change contrast is picked, so it is hidden and the
				// fold-change plot is activated in its place.
				bool wasSelected = ScatterPlot != null && !ScatterPlot.IsPopOut && ScatterPlot.IsActive && !ScatterPlot.IsHidden;
				if (ScatterPlot != null)
					ScatterPlot.IsHidden = true;
				if (FCScatterPlot != null)
					FCScatterPlot.IsHidden = false;

                if (wasSelected && FCScatterPlot != null)
                    _tabCollection.ActiveTab(FCScatterPlot);
			}
			else
			{
				bool wasSelected = FCScatterPlot != null && !FCScatterPlot.IsPopOut && FCScatterPlot.IsActive && !FCScatterPlot.IsHidden;
				if (ScatterPlot != null)
					ScatterPlot.IsHidden = false;
				if (FCScatterPlot != null)
					FCScatterPlot.IsHidden = true;

                if (wasSelected && ScatterPlot != null)
                    _tabCollection.ActiveTab(ScatterPlot);
			}
		}
		/// <summary>
		/// The first call creates the table; later calls only set its contrast. Each other tab is
		/// created once when null and its data is present, then all are added and a saved
		/// interaction network is reopened.
		/// </summary>
		public override void LoadTabs(ContrastVM currentContrast, ContrastSelectionVM contrastSelection)
		{
			if (Table == null)
			{
				// The table's column set, read through this accessor, decides below which extra
				// buttons and plots appear.
				var tableAccessor = _tacResult.TableManager.GetTableAccessor("tc_table");
				Table = new TCTableVM(_tacResult, tableAccessor, _settings.GetSubConfig("GeneViewTableSubConfig"), currentContrast, contrastSelection.AllContrasts);
				Table.ExportCommands.Add(new NamedGenericCommand("Export AED", ExportAED));
				// Sample signal export is offered only when the result has a sample reader.
				if (_tacResult.SampleReader != null)
					Table.ExportCommands.Add(new NamedGenericCommand("Export Sample Signals", () => ExportSampleSignals(Table, _tacResult, SampleTableTab)));
				Table.ExportCommands.Add(new NamedGenericCommand("Export...", () => ExportAdvance(Table, _tacResult, SampleTableTab)));

                // The interaction button needs a GeneSymbol or TargetGenes column to map against.
                if (tableAccessor.HasColumn(new TACLibrary.Table.ColumnIdentifier("GeneSymbol", null)) || tableAccessor.HasColumn(new TACLibrary.Table.ColumnIdentifier("TargetGenes", null)))
                    Table.CustomButtons.Add(GetInteractionNetworkButton);

				// Initialized before the table tab and every plot wrap it.
				Table.Initialize();
				TableTab = new TCTableTabVM(_tacResult, contrastSelection, Table, "Gene Table") { TabIndex = 0 };
			}
			else
			{
				Table.CurrentContrast = currentContrast;
			}

			if (SummaryTab == null)
			{
				SummaryTab = new GeneSummaryTabVM(_tacResult, Table, contrastSelection) { TabIndex = 0 };
			}
			if (ScatterPlot == null)
			{
				// Plots the G2 group average against the G1 group average.
				ScatterPlot = new SignalScatterPlotVM(_tacResult, Table, TACLibrary.ColumnKeys_Analysis.Group_Avg.G2Key, TACLibrary.ColumnKeys_Analysis.Group_Avg.G1Key, _settings.GetSubConfig("SignalScatterPlotSubConfig")) { TabIndex = 1 };
				ScatterPlot.Initialize();
			}
			if (FCScatterPlot == null)
			{
				// Without any fold-change contrast FCScatterPlot stays null, which the visibility
				// logic allows for.
				if (Table.AllContrasts.Any(c => c.ContrastType == TACLibrary.Analysis.ContrastType.FoldChange))
				{
					FCScatterPlot = new FCScatterPlotVM(_tacResult, Table, _settings.GetSubConfig("FCScatterPlotSubConfig")) { TabIndex = 1 };
					FCScatterPlot.Initialize();
				}
			}
			// Runs after both scatter plots may exist so the first view matches the current
			// contrast.
			UpdateScatterPlotVisibility();

			// Created only if a "contrast_pval" column exists for the current contrast's index;
			// the check happens while the plot is null, so it depends on the contrast current at
			// that load.
			if (FCVolcanoPlot == null && Table.AllColumns.Any(c => c.ColumnID.ColumnKey == "contrast_pval" && Table.CurrentContrast.ContrastIndex == c.ColumnID.ContrastIndex))
			{
				FCVolcanoPlot = new FCVolcanoPlotVM(_tacResult, Table, _settings.GetSubConfig("FCVolcanoPlotSubConfig")) { TabIndex = 1 };
				FCVolcanoPlot.Initialize();
			}
			// Clustering needs per-sample data, so it requires a sample reader and reads the
			// sample table from SampleTableTab.
			if (ClusterPlot == null && _tacResult.SampleReader != null)
			{
				ClusterPlot = new ClusteringPlotVM(_tacResult, Table, SampleTableTab.Table, _settings.GetSubConfig("ClusteringPlotSubConfig"), "Hierarchical Clustering") { TabIndex = 1 };
				ClusterPlot.Initialize();
			}
			string bridgdbOrg;
			// The organism must be set and supported; the out value is the organism identifier
			// handed to the pathways graph.
			if (WikiPathwaysPlot == null && !string.IsNullOrWhiteSpace(_tacResult.Organism) && WikiPathways.WikiPathwaysServiceMethods.IsOrganismSupported(_tacResult.Organism, out bridgdbOrg))
			{
				WikiPathwaysPlot = new WikiPathwaysGraphVM(Table, _settings.GetSubConfig("WikiPathwaysSubConfig"), bridgdbOrg) { TabIndex = 1 };
				WikiPathwaysPlot.Initialize();
			}
			if (ProbesetDetailTab == null && _tacResult.SampleReader != null)
			{
				ProbesetDetailTab = new ProbesetDetailTabVM(_tacResult, Table, SampleTableTab.Table, _settings.GetSubConfig("ProbesetDetailSubConfig")) { TabIndex = 1 };
				ProbesetDetailTab.Initialize();
			}
			// The chromosome summary needs a cytoband file name, Strand, Start and Stop columns,
			// and that file present under the library path.
			if (ChrSummaryPlot == null && !String.IsNullOrEmpty(_tacResult.CytobandsFileName))
			{
				if (Table.TableAccessor.HasColumn(new TACLibrary.Table.ColumnIdentifier("Strand", null)) && Table.TableAccessor.HasColumn(new TACLibrary.Table.ColumnIdentifier("Start", null)) && Table.TableAccessor.HasColumn(new TACLibrary.Table.ColumnIdentifier("Stop", null)))
				{
					String cytobandFilePath = System.IO.Path.Combine(TACLibrary.Config.ConfigService.Instance.LibraryPath, _tacResult.CytobandsFileName);
					if (System.IO.File.Exists(cytobandFilePath))
					{
						ChrSummaryPlot = new ChrSummaryGraphVM(_tacResult, cytobandFilePath, Table, _settings.GetSubConfig("ChrSummarySubConfig")) { TabIndex = 1 };
						ChrSummaryPlot.Initialize();
					}
				}
			}

			// Added in this order: table, summary, samples, then the plots and detail tabs.
			AddTab(TableTab);
            AddTab(SummaryTab);
            AddTab(SampleTableTab);
			AddTab(ScatterPlot);
			AddTab(FCScatterPlot);
			AddTab(FCVolcanoPlot);
			AddTab(ClusterPlot);
			AddTab(WikiPathwaysPlot);
			AddTab(ProbesetDetailTab);
			AddTab(ChrSummaryPlot);

            // Reopens the file saved by SaveTabs; errors are not shown, and the tab is added
            // without being activated.
            if (TargetMapping == null)
            {
                string interactionFile = _settings.Get<string>("Interaction_RelativePath", null);
                if(!string.IsNullOrEmpty(interactionFile))
                {
                    // Joins the stored relative path with the result file's directory and reverses
                    // the URI escaping applied when saving.
                    interactionFile = Uri.UnescapeDataString(System.IO.Path.Combine(System.IO.Path.GetDirectoryName(_tacResult.FilePath), interactionFile));
                    if(OpenInteractionNetwork(interactionFile, false))
                    {
                        _tabCollection.AllTabs.Add(TargetMapping);
                        TargetMapping.OnRemoved += TargetMapping_OnRemoved;
                    }
                }
            }
		}
		/// <summary>
		/// Keeps Table, TableTab and WikiPathwaysPlot, so the next LoadTabs only updates the
		/// contrast on the table instead of rebuilding it.
		/// </summary>
		public override void UnloadTabs()
		{
			if (ScatterPlot != null) { ScatterPlot.Dispose(); ScatterPlot = null; }
			if (FCScatterPlot != null) { FCScatterPlot.Dispose(); FCScatterPlot = null; }
			if (FCVolcanoPlot != null) { FCVolcanoPlot.Dispose(); FCVolcanoPlot = null; }
			if (ClusterPlot != null) { ClusterPlot.Dispose(); ClusterPlot = null; }
			if (ChrSummaryPlot != null) { ChrSummaryPlot.Dispose(); ChrSummaryPlot = null; }
			if (SummaryTab != null) { SummaryTab.Dispose(); SummaryTab = null; }
			if (ProbesetDetailTab != null) { ProbesetDetailTab.Dispose(); ProbesetDetailTab = null; }
            if (TargetMapping != null)
            {
                TargetMapping.OnRemoved -= TargetMapping_OnRemoved;
                TargetMapping.Dispose();
                TargetMapping = null;
            }
		}
		#endregion
	}

	/// <summary>
	/// Boolean table column whose value is derived from other boolean columns; each instance gets a
	/// fresh GUID and is marked nullable.
	/// </summary>
	public class IsExpressedColumnVM : ColumnVM
	{
		#region Members
		private readonly string[] _isExpColKeys;
		private readonly bool _allMustBeExpressed;
		#endregion

		#region Constructor
		public IsExpressedColumnVM(TACLibrary.Table.ITableAccessor table, String colKey, String colName, int? contrastIndex, bool allMustBeExpressed, Action<ColumnVM, bool> onCopyColumn, List<ContrastVM> contrasts, string[] isExpColKeys)
			: base(table, new TACLibrary.Table.ColumnInfo(new TACLibrary.Table.ColumnIdentifier(colKey, contrastIndex), colName, TACLibrary.Table.TableColumnType.General, TACLibrary.Table.TableValueType.Boolean, true, Guid.NewGuid().ToString()), colName, onCopyColumn, contrasts)
		{
			_isExpColKeys = isExpColKeys;
			_allMustBeExpressed = allMustBeExpressed;
		}
		#endregion

		/// <summary>
		/// Looks up each key at this column's contrast index, passing _inverse, and wraps them.
		/// Only T = bool succeeds, since the wrapper implements ITableColumn&lt;bool&gt;; any other
		/// T throws.
		/// </summary>
		protected override TACLibrary.Table.ITableColumn<T> GetTableColumn<T>()
		{
			var cols = _isExpColKeys.Select(c => _table.GetColumn<bool>(new TACLibrary.Table.ColumnIdentifier(c, this.ColumnID.ContrastIndex), _inverse)).ToArray();
			TACLibrary.Table.ITableColumn tableCol = new DynamicIsExpressedColumn(this.ColumnInfo, _allMustBeExpressed, cols);
			if (tableCol is TACLibrary.Table.ITableColumn<T>)
				return (TACLibrary.Table.ITableColumn<T>)tableCol;
			throw new Exception(String.Format("Unable to cast typeof {0} to {1}", tableCol.GetType().ToString(), typeof(T).ToString()));
		}

	}
	/// <summary>
	/// Same derived expressed-flag column as IsExpressedColumnVM, built on SubRowColumnVM.
	/// </summary>
	public class IsExpressedSubRowColumnVM : SubRowColumnVM
	{
		#region Members
		private readonly string[] _isExpColKeys;
		private readonly bool _allMustBeExpressed;
		#endregion

		#region Constructor
		public IsExpressedSubRowColumnVM(TACLibrary.Table.ITableAccessor table, String colKey, String colName, int? contrastIndex, bool allMustBeExpressed, Action<ColumnVM, bool> onCopyColumn, List<ContrastVM> contrasts, string[] isExpColKeys)
			: base(table, new TACLibrary.Table.ColumnInfo(new TACLibrary.Table.ColumnIdentifier(colKey, contrastIndex), colName, TACLibrary.Table.TableColumnType.General, TACLibrary.Table.TableValueType.Boolean, true, Guid.NewGuid().ToString()), colName, onCopyColumn, contrasts)
		{
			_isExpColKeys = isExpColKeys;
			_allMustBeExpressed = allMustBeExpressed;
		}
		#endregion

		protected override TACLibrary.Table.ITableColumn<T> GetTableColumn<T>()
		{
			var cols = _isExpColKeys.Select(c => _table.GetColumn<bool>(new TACLibrary.Table.ColumnIdentifier(c, this.ColumnID.ContrastIndex), _inverse)).ToArray();
			TACLibrary.Table.ITableColumn tableCol = new DynamicIsExpressedColumn(this.ColumnInfo, _allMustBeExpressed, cols);
			if (tableCol is TACLibrary.Table.ITableColumn<T>)
				return (TACLibrary.Table.ITableColumn<T>)tableCol;
			throw new Exception(String.Format("Unable to cast typeof {0} to {1}", tableCol.GetType().ToString(), typeof(T).ToString()));
		}
	}
	/// <summary>
	/// Read-only computed column: values come from the source columns on every read, so loading,
	/// saving and writing have nothing to act on.
	/// </summary>
	internal class DynamicIsExpressedColumn : TACLibrary.Table.ITableColumn<bool>
	{
		private readonly TACLibrary.Table.ColumnInfo _colInfo;
		private readonly bool _allMustBeExpressed;
		private readonly TACLibrary.Table.ITableColumn<bool>[] _isExpCols;

		public DynamicIsExpressedColumn(TACLibrary.Table.ColumnInfo colInfo, bool allMustBeExpressed, TACLibrary.Table.ITableColumn<bool>[] isExpCols)
		{
			_colInfo = colInfo;
			_isExpCols = isExpCols;
			_allMustBeExpressed = allMustBeExpressed;
		}
		public TACLibrary.Table.ColumnIdentifier ColumnID
		{
			get { return _colInfo.ColumnID; }
		}

		public string ColumnName
		{
			get { return _colInfo.ColumnName; }
		}

		public TACLibrary.Table.TableColumnType ColumnType
		{
			get { return _colInfo.ColumnType; }
		}

		public string GUID
		{
			get { return _colInfo.GUID; }
		}

		public bool IsNullable
		{
			get { return _colInfo.IsNullable; }
		}

		public TACLibrary.Table.TableValueType ValueType
		{
			get { return _colInfo.ValueType; }
		}

		public void Load()
		{
		}

		public void RemoveValue(int rowIndex)
		{
		}

		public void Save()
		{
		}

		public void SetValue(int rowIndex, bool value)
		{
		}

		public void SetValues(bool[] values)
		{
		}

		/// <summary>
		/// Fails with value false if any source column lacks a value for the row. Otherwise ANDs or
		/// ORs the flags: true,false,true gives false when all must be expressed and true
		/// otherwise. With no source columns the AND mode gives true and the OR mode false.
		/// </summary>
		public bool TryGetValue(int rowIndex, out bool value)
		{
			var vals = new bool[_isExpCols.Length];
			for (int i = 0; i < _isExpCols.Length; i++)
			{
				if (!_isExpCols[i].TryGetValue(rowIndex, out vals[i]))
				{
					value = false;
					return false;
				}
			}

			if (_allMustBeExpressed)
			{
				for (int j = 0; j < vals.Length; j++)
				{
					if (!vals[j])
					{
						value = false;
						return true;
					}
				}
				value = true;
				return true;
			}
			for (int j = 0; j < vals.Length; j++)
			{
				if (vals[j])
				{
					value = true;
					return true;
				}
			}
			value = false;
			return true;
		}
	}
}
