/*
 * Builds, saves and tears down the tab view models for the alt-splice result screen in two modes,
 * comparison and all conditions. Each mode's loader creates a TC table and a PJ table from the
 * "tc_table" and "pj_table" accessors only when the property is still null, selects the first TC
 * row if nothing is selected, and wires TC selection changes so the PJ table follows them through
 * SetTC. A single SplicingStructureReader built in the constructor is shared by the visualization
 * and 3D line plot tabs. Contrast changes are pushed into whichever tables exist, and save
 * cascades to every child before the base class. Unloading either mode clears all tabs and
 * disposes and nulls every child, so the next load rebuilds them.
 */
using System;
using System.Data;
using System.Linq;
using System.Windows.Forms;
using TACLibrary;
using TACLibrary.Config;
using TACLibrary.Table;
using TACResources;
using TACResources.Table;
using TACResources.ViewModels;
using TACViewerLibrary.AllConditions;
using TACViewerLibrary.Export;
using TACViewerLibrary.Sample;
using TACViewerLibrary.Summary;
using TACViewerLibrary.AltSplice.Splicing3DLineGraph;

namespace TACViewerLibrary.AltSplice
{
    public class AltSpliceResultVM : ContrastResultVM
    {
        #region Public Property

        // field
        private readonly SplicingStructureReader _structureReader;

        // All contrasts
        public AltSpliceTCTableVM ComparisonTCTable { get; private set; }
        public AltSpliceTableVM ComparisonPJTable { get; private set; }
        public AltSpliceTableTabVM ComparisonTableTab { get; private set; }
        public AltSpliceSummaryTabVM ComparisonSummaryTab { get; private set; }
        public AltSpliceVisualizationTabVM AltSpliceVisualization { get; private set; }
        public Splicing3DLineGraphTabVM Comparison3DLinePlot { get; private set; }

        // All conditions
        public AltSpliceAllConditionsTCTableVM AllConditionsTCTable { get; private set; }
        public AltSpliceAllConditionsPJTableVM AllConditionsPJTable { get; private set; }
        public AltSpliceTableTabVM AllConditionsTableTab { get; private set; }
        public Splicing3DLineGraphTabVM AllConditions3DLinePlot { get; private set; }
        /// <summary>
        /// Requires a non-empty MapFileName; the split-mode subscription made here is removed in
        /// OnDispose.
        /// </summary>
        public AltSpliceResultVM(TACResult tacResult, ViewerSetting settings, ContrastSelectionVM contrastSelection, Sample.ContrastSampleTableVM sampleTable)
            : base(tacResult, contrastSelection, sampleTable, "Alt-Splice View", settings, SplitOption.Vertical)
        {
            // Throws before the reader is built or any handler is hooked, so a failed construction
            // leaves no subscription behind.
            if (string.IsNullOrEmpty(tacResult.MapFileName)) { throw new Exception("MapFileName is not specified"); }
            _structureReader = new SplicingStructureReader(ConfigService.Instance.GetLibraryFilePath(tacResult.MapFileName, true));
            TabCollection.SplitModeChanged += TabCollection_SplitModeChanged;
        }

        #endregion

        #region Alt-Splice All Conditions
        /// <summary>
        /// Pushes CurrentContrast rather than the newContrast argument; the null checks cover
        /// contrast changes that arrive before the tabs are loaded or after DisposeTabs has cleared
        /// them.
        /// </summary>
        protected override void OnAllConditionsContrastChanged(ContrastVM prev, ContrastVM newContrast)
        {
            if (AllConditionsTCTable != null) AllConditionsTCTable.CurrentContrast = CurrentContrast;
            if (AllConditionsPJTable != null) AllConditionsPJTable.CurrentContrast = CurrentContrast;
        }

        /// <summary>
        /// Each child is built only while its property is null, so a repeated call reuses the
        /// existing view models and just adds the tabs again. The TC table must be initialized and
        /// given a selection before the PJ table is built, because the PJ table receives that
        /// selected row in its constructor.
        /// </summary>
        protected override void LoadAllConditionsTabs()
        {
            ITableAccessor tcTable = _tacResult.TableManager.GetTableAccessor("tc_table");
            ITableAccessor pjTable = _tacResult.TableManager.GetTableAccessor("pj_table");

            // All conditions view
            if (AllConditionsTCTable == null)
            {
                AllConditionsTCTable = new AltSpliceAllConditionsTCTableVM(_tacResult, tcTable, pjTable, _settings.GetSubConfig("AltSpliceAllConditionsTCTableSubConfig"), CurrentContrast, ContrastSelection.AllContrasts);
                // Sample-signal export is offered only when there is a sample reader and it has
                // exon-level data.
                if (_tacResult.SampleReader != null && _tacResult.SampleReader.HasExonLevel)
                {
                    AllConditionsTCTable.ExportCommands.Add(new NamedGenericCommand("Export Sample Signals", () =>
                    {
                        ExportSampleSignals(AllConditionsTCTable, false);
                    }));
                }
                AllConditionsTCTable.ExportCommands.Add(new NamedGenericCommand("Export...", () => { ExportAdvance(false); }));
                // Initialize runs after the export commands are added, so it already sees the full
                // command list.
                AllConditionsTCTable.Initialize();
                // Selects the first row only when the table has rows and nothing is selected yet;
                // with an empty table mainRow below stays null and the PJ table is built with a
                // null row.
                if (AllConditionsTCTable.Collection.Count > 0 && AllConditionsTCTable.Collection.SelectedRows.Count == 0) AllConditionsTCTable.Collection.Select(AllConditionsTCTable.Collection[0]);
                // The starting selection reaches the PJ table through its constructor; every later
                // TC selection change reaches it through this handler.
                AllConditionsTCTable.Collection.SelectionChanged += AllConditionsTCTable_SelectionChanged;

            }
            RowVM mainRow = AllConditionsTCTable.Collection.SelectedRows.FirstOrDefault();

            if (AllConditionsPJTable == null)
            {
                AllConditionsPJTable = new AltSpliceAllConditionsPJTableVM(_tacResult, pjTable, mainRow, _settings.GetSubConfig("AltSpliceAllConditionsPJTableSubConfig"), CurrentContrast, ContrastSelection.AllContrasts);
                if (_tacResult.SampleReader != null && _tacResult.SampleReader.HasExonLevel)
                {
                    AllConditionsPJTable.ExportCommands.Add(new NamedGenericCommand("Export Sample Signals", () =>
                    {
                        ExportSampleSignals(AllConditionsPJTable, true);
                    }));
                }
                AllConditionsPJTable.ExportCommands.Add(new NamedGenericCommand("Export...", () => { ExportAdvance_PJ(false); }));
                AllConditionsPJTable.Initialize();
            }

            // Uses the same "AltSpliceTableTabSubConfig" key as the comparison table tab, so both
            // modes read and write the same split layout settings.
            if (AllConditionsTableTab == null) AllConditionsTableTab = new AltSpliceTableTabVM(ContrastSelection, _settings.GetSubConfig("AltSpliceTableTabSubConfig"), AllConditionsTCTable, AllConditionsPJTable);

            // The plot is initialized right after construction, using the shared structure reader.
            if (AllConditions3DLinePlot == null) { AllConditions3DLinePlot = new Splicing3DLineGraphTabVM(AllConditionsPJTable, AllConditionsTCTable, _settings.GetSubConfig("AltSplice3DLineGraphSubConfig"), _structureReader) { TabIndex = 1 }; AllConditions3DLinePlot.Initialize(); }

            // Tabs are added in this order: table tab, the base class's sample table tab, then the
            // 3D line plot.
            AddTab(AllConditionsTableTab);
            AddTab(SampleTableTab);
            AddTab(AllConditions3DLinePlot);
        }

        /// <summary>
        /// Exports with ExportColumnOption.SampleSignalsOnly; isExonTable is true for the PJ tables
        /// and false for the TC tables. A null SampleTableTab is passed on as a null sample table.
        /// </summary>
        private void ExportSampleSignals(TableVM table, bool isExonTable)
        {
            if (table == null) return;
            TableExporter.Export(table, _tacResult, SampleTableTab == null ? null : SampleTableTab.Table, false, false, false, ExportColumnOption.SampleSignalsOnly, false, false, true, false, isExonTable);
        }

        /// <summary>
        /// Ignores events that arrive after disposal or after the TC table was cleared. Otherwise
        /// it hands the first selected row to the PJ table, which is null when the selection is
        /// empty.
        /// </summary>
        private void AllConditionsTCTable_SelectionChanged(object sender, EventArgs e)
        {
            if (Disposed || AllConditionsTCTable == null) return;
            RowVM mainRow = AllConditionsTCTable.Collection.SelectedRows.FirstOrDefault();
            if (AllConditionsPJTable != null) AllConditionsPJTable.SetTC(mainRow);
        }
        #endregion

        #region Alt-Splice Comparison
        /// <summary>
        /// Same as the all-conditions case, and also pushes CurrentContrast into the visualization
        /// tab.
        /// </summary>
        protected override void OnComparisonContrastChanged(ContrastVM prev, ContrastVM newContrast)
        {
            if (ComparisonTCTable != null) ComparisonTCTable.CurrentContrast = CurrentContrast;
            if (ComparisonPJTable != null) ComparisonPJTable.CurrentContrast = CurrentContrast;
            if (AltSpliceVisualization != null) AltSpliceVisualization.CurrentContrast = CurrentContrast;
        }

        /// <summary>
        /// Follows the same lazy build order as LoadAllConditionsTabs, with an AED export, a
        /// RowOpened hook, a visualization tab and a summary tab added. SampleTableTab must already
        /// exist here, because the visualization reads its Table without a null check.
        /// </summary>
        protected override void LoadComparisonTabs()
        {
            ITableAccessor tcTable = _tacResult.TableManager.GetTableAccessor("tc_table");
            ITableAccessor pjTable = _tacResult.TableManager.GetTableAccessor("pj_table");

            // Comparison view
            if (ComparisonTCTable == null)
            {
                ComparisonTCTable = new AltSpliceTCTableVM(_tacResult, tcTable, pjTable, _settings.GetSubConfig("AltSpliceTCTableSubConfig"), CurrentContrast, ContrastSelection.AllContrasts);
                // AED export is offered only on the comparison TC table and is the first entry in
                // its export list.
                ComparisonTCTable.ExportCommands.Add(new NamedGenericCommand("Export AED", () => { ExportAED(); }));
                if (_tacResult.SampleReader != null && _tacResult.SampleReader.HasExonLevel)
                {
                    ComparisonTCTable.ExportCommands.Add(new NamedGenericCommand("Export Sample Signals", () => { ExportSampleSignals(ComparisonTCTable, false); }));
                }
                ComparisonTCTable.ExportCommands.Add(new NamedGenericCommand("Export...", () => { ExportAdvance(true); }));
                ComparisonTCTable.Initialize();
                if (ComparisonTCTable.Collection.Count > 0 && ComparisonTCTable.Collection.SelectedRows.Count == 0) ComparisonTCTable.Collection.Select(ComparisonTCTable.Collection[0]);
                // Opening a TC row zooms the visualization (see ComparisonTCTable_RowOpened),
                // while selection changes only refresh the PJ table.
                ComparisonTCTable.RowOpened += ComparisonTCTable_RowOpened;
                ComparisonTCTable.Collection.SelectionChanged += ComparisonTCTable_SelectionChanged;
            }
            RowVM mainRow = ComparisonTCTable.Collection.SelectedRows.FirstOrDefault();

            if (ComparisonPJTable == null)
            {
                ComparisonPJTable = new AltSpliceTableVM(_tacResult, pjTable, mainRow, _settings.GetSubConfig("AltSplicePJTableSubConfig"), CurrentContrast, ContrastSelection.AllContrasts);
                if (_tacResult.SampleReader != null && _tacResult.SampleReader.HasExonLevel)
                {
                    ComparisonPJTable.ExportCommands.Add(new NamedGenericCommand("Export Sample Signals", () => { ExportSampleSignals(ComparisonPJTable, true); }));
                }
                ComparisonPJTable.ExportCommands.Add(new NamedGenericCommand("Export...", () => { ExportAdvance_PJ(true); }));
                ComparisonPJTable.Initialize();
            }

            if (ComparisonTableTab == null) ComparisonTableTab = new AltSpliceTableTabVM(ContrastSelection, _settings.GetSubConfig("AltSpliceTableTabSubConfig"), ComparisonTCTable, ComparisonPJTable);

            // The visualization gets the PJ table, both raw accessors, the sample table and the
            // shared structure reader, and it tracks contrast changes through
            // OnComparisonContrastChanged.
            if (AltSpliceVisualization == null) AltSpliceVisualization = new AltSpliceVisualizationTabVM(_tacResult, CurrentContrast, ComparisonPJTable, tcTable, pjTable, _settings.GetSubConfig("AltSpliceVisualizationSubConfig"), SampleTableTab.Table, _structureReader) { TabIndex = 1 };

            // The summary tab is the only tab here with TabIndex 0; the visualization and 3D plot
            // use 1.
            if (ComparisonSummaryTab == null) ComparisonSummaryTab = new AltSpliceSummaryTabVM(_tacResult, ComparisonTCTable, ContrastSelection) { TabIndex = 0 };

            if (Comparison3DLinePlot == null) { Comparison3DLinePlot = new Splicing3DLineGraphTabVM(ComparisonPJTable, ComparisonTCTable, _settings.GetSubConfig("AltSplice3DLineGraphSubConfig"), _structureReader) { TabIndex = 1 }; Comparison3DLinePlot.Initialize(); }


            // Add tabs
            AddTab(ComparisonTableTab);
            AddTab(ComparisonSummaryTab);
            AddTab(SampleTableTab);
            AddTab(AltSpliceVisualization);
            AddTab(Comparison3DLinePlot);
        }

        /// <summary>
        /// Ignores the row argument and zooms to the PJ table's first selected row, which may be
        /// null when the PJ table has no selection.
        /// </summary>
        private void ComparisonTCTable_RowOpened(RowVM row, RowOpenAction rowAction)
        {
            if (ComparisonPJTable != null && AltSpliceVisualization != null) AltSpliceVisualization.ZoomTo(ComparisonPJTable.Collection.SelectedRows.FirstOrDefault());
        }

        private void ExportAED()
        {
            if (ComparisonTCTable == null) return;
            AEDExporter.Export(_tacResult, ComparisonTCTable);
        }
        #endregion

        #region Common

        /// <summary>
        /// Mirrors AllConditionsTCTable_SelectionChanged for the comparison tables.
        /// </summary>
        private void ComparisonTCTable_SelectionChanged(object sender, EventArgs e)
        {
            if (Disposed || ComparisonTCTable == null) return;
            RowVM mainRow = ComparisonTCTable.Collection.SelectedRows.FirstOrDefault();
            if (ComparisonPJTable != null) ComparisonPJTable.SetTC(mainRow);
        }

        /// <summary>
        /// Both unload methods do the same thing: they empty the whole tab collection and dispose
        /// the children of both modes, not just the mode being unloaded.
        /// </summary>
        protected override void UnloadAllConditionsTabs()
        {
            ResourceUtils.ClearObservableCollection(TabCollection.AllTabs);
            DisposeTabs();
        }

        protected override void UnloadComparisonTabs()
        {
            ResourceUtils.ClearObservableCollection(TabCollection.AllTabs);
            DisposeTabs();
        }

        /// <summary>
        /// The comparison flag picks which TC table to export. Export runs only when the dialog
        /// returns true, so both false and null count as cancel. The using block disposes the
        /// dialog on that early return as well.
        /// </summary>
        private void ExportAdvance(bool comparison)
        {
            TableVM table = comparison ? (TableVM)ComparisonTCTable : AllConditionsTCTable;
            if (table == null) return;

            // The second flag requires both a sample reader and DABG data; the third argument is
            // true here and false in the PJ variant.
            using (ExportDialogVM dia = new ExportDialogVM(_tacResult.SampleReader != null, _tacResult.SampleReader != null && _tacResult.SampleReader.HasDABG, true))
            {
                bool? result = dia.ShowDialog();
                if (result != true) return;

                TableExporter.Export(table, _tacResult, SampleTableTab == null ? null : SampleTableTab.Table, dia.SelectionOnly, dia.AllRows, dia.AllColumns, dia.ColumnOption, dia.IncludeDabg, dia.IncludeAllSamples, dia.IncludeExonLevel, dia.IncludeAllPrecision, false);
            }

        }
        /// <summary>
        /// PJ counterpart of ExportAdvance; it passes false to the dialog and exports with
        /// isExonTable set to true.
        /// </summary>
        private void ExportAdvance_PJ(bool comparison)
        {
            TableVM table = comparison ? (TableVM)ComparisonPJTable : AllConditionsPJTable;
            if (table == null) return;

            using (ExportDialogVM dia = new ExportDialogVM(_tacResult.SampleReader != null, _tacResult.SampleReader != null && _tacResult.SampleReader.HasDABG, false))
            {
                bool? result = dia.ShowDialog();
                if (result != true) return;

                TableExporter.Export(table, _tacResult, SampleTableTab == null ? null : SampleTableTab.Table, dia.SelectionOnly, dia.AllRows, dia.AllColumns, dia.ColumnOption, dia.IncludeDabg, dia.IncludeAllSamples, dia.IncludeExonLevel, dia.IncludeAllPrecision, isExonTable: true);
            }
        }

        /// <summary>
        /// Keeps the table tab's inner split at right angles to the outer tab split. For example,
        /// if the collection switches to Vertical while the table is Vertical, the table becomes
        /// Horizontal; if the table is already Horizontal, nothing changes. The all-conditions tab
        /// wins when both exist, and a popped-out tab is left alone.
        /// </summary>
        private void TabCollection_SplitModeChanged(object sender, EventArgs e)
        {
            if (TabCollection != null)
            {
                AltSpliceTableTabVM table = (AllConditionsTableTab != null) ? AllConditionsTableTab : ComparisonTableTab;
                if (table != null && !table.IsPopOut)
                {
                    if (TabCollection.SplitMode == SplitOption.Vertical && table.SplitMode == SplitOption.Vertical) table.SplitMode = SplitOption.Horizontal;
                    else if (TabCollection.SplitMode == SplitOption.Horizontal && table.SplitMode == SplitOption.Horizontal) table.SplitMode = SplitOption.Vertical;
                }
            }
        }

        /// <summary>
        /// Each existing child saves its own state first, then the base class saves.
        /// </summary>
        protected override void OnSave()
        {
            if (AltSpliceVisualization != null) AltSpliceVisualization.Save();
            if (ComparisonSummaryTab != null) ComparisonSummaryTab.Save();

            if (ComparisonTableTab != null) ComparisonTableTab.Save();
            if (ComparisonPJTable != null) ComparisonPJTable.Save();
            if (ComparisonTCTable != null) ComparisonTCTable.Save();
            if (Comparison3DLinePlot != null) Comparison3DLinePlot.Save();

            if (AllConditionsTableTab != null) AllConditionsTableTab.Save();
            if (AllConditionsPJTable != null) AllConditionsPJTable.Save();
            if (AllConditionsTCTable != null) AllConditionsTCTable.Save();

            base.OnSave();
        }
        /// <summary>
        /// Unhooks this view model's handlers from the TC tables before disposing them, and nulls
        /// every property so the lazy loaders rebuild them. A second call finds every property null
        /// and does nothing.
        /// </summary>
        private void DisposeTabs()
        {
            if (Comparison3DLinePlot != null) { Comparison3DLinePlot.Dispose(); Comparison3DLinePlot = null; }
            if (AltSpliceVisualization != null) { AltSpliceVisualization.Dispose(); AltSpliceVisualization = null; }
            if (ComparisonSummaryTab != null) { ComparisonSummaryTab.Dispose(); ComparisonSummaryTab = null; }
            if (ComparisonTableTab != null) { ComparisonTableTab.Dispose(); ComparisonTableTab = null; }
            if (ComparisonPJTable != null) { ComparisonPJTable.Dispose(); ComparisonPJTable = null; }
            if (ComparisonTCTable != null)
            {
                ComparisonTCTable.RowOpened -= ComparisonTCTable_RowOpened;
                ComparisonTCTable.Collection.SelectionChanged -= ComparisonTCTable_SelectionChanged;
                ComparisonTCTable.Dispose();
                ComparisonTCTable = null;
            }

            if (AllConditions3DLinePlot != null) { AllConditions3DLinePlot.Dispose(); AllConditions3DLinePlot = null; }
            if (AllConditionsTableTab != null) { AllConditionsTableTab.Dispose(); AllConditionsTableTab = null; }
            if (AllConditionsPJTable != null) { AllConditionsPJTable.Dispose(); AllConditionsPJTable = null; }
            if (AllConditionsTCTable != null)
            {
                AllConditionsTCTable.Collection.SelectionChanged -= AllConditionsTCTable_SelectionChanged;
                AllConditionsTCTable.Dispose();
                AllConditionsTCTable = null;
            }
        }
        protected override void OnDispose()
        {
            // The Disposed check limits the unsubscribe to the first disposal.
            if (!Disposed) TabCollection.SplitModeChanged -= TabCollection_SplitModeChanged;

            DisposeTabs();

            base.OnDispose();
        }
        #endregion
    }

}
