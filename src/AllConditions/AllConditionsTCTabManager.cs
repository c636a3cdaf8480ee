/*
 * Builds, saves and tears down the tabs of the all-conditions gene view for one analysis result.
 * LoadTabs creates the gene table from the "tc_table" accessor only once, adds its export commands
 * and wraps it in a table tab. When sample data and a sample table are present, it also builds a
 * probeset detail tab and a clustering plot, each reading that same gene table and the sample
 * table. UnloadTabs and DisposeTabs dispose the plots first, then the table tab and the table, and
 * clear each property so the next LoadTabs rebuilds them. The sample table tab is supplied by the
 * caller and is shown here but never disposed.
 */
using System.Runtime.CompilerServices;
using TACLibrary;
using TACLibrary.Config;
using TACLibrary.Table;
using TACResources;
using TACResources.Table;
using TACResources.ViewModels;
using TACViewerLibrary.Graph.ClusteringPlot;
using TACViewerLibrary.Graph.ProbesetDetail;
using TACViewerLibrary.Sample;
using TACViewerLibrary.TC;

namespace TACViewerLibrary.AllConditions
{
    public class AllConditionsTCTabManager : ResultTabManager
    {
        #region Fields

        /// <summary>
        /// Sample table tab supplied by the caller, used by the exports and both plots; this
        /// manager never disposes it.
        /// </summary>
        private readonly ContrastSampleTableTabVM _sampleTableTab;
        #endregion

        #region Properties

        /// <summary>
        /// All conditions gene table
        /// </summary>
        public AllConditionsTCTableVM AllConditionsTable { get; private set; }
        /// <summary>
        /// All conditions gene table tab
        /// </summary>
        public TCTableTabVM AllConditionsTableTab { get; private set; }
        /// <summary>
        /// All conditions clustering plot
        /// </summary>
        public ClusteringPlotVM AllConditionsClusterPlot { get; private set; }
        /// <summary>
        /// All conditions probeset detail plot
        /// </summary>
        public ProbesetDetailTabVM AllConditionsProbesetDetailTab { get; private set; }
        #endregion

        #region Constructors

        /// <summary>
        /// sampleTableTab may be null; LoadTabs then skips the probeset detail and clustering tabs.
        /// </summary>
        public AllConditionsTCTabManager(TACResult tacResult, ViewerSetting settings, SplitTabCollectionVM tabCollection, ContrastSampleTableTabVM sampleTableTab)
            : base(tacResult, settings, tabCollection)
        {
            _sampleTableTab = sampleTableTab;
        }

        #endregion

        #region Methods
        public override void LoadTabs(ContrastVM currentContrast, ContrastSelectionVM contrastSelection)
        {
            // The null check means repeated LoadTabs calls reuse the existing table and tab until
            // UnloadTabs or DisposeTabs clears them.
            if (AllConditionsTable == null)
            {
                ITableAccessor genetableAccessor = _tacResult.TableManager.GetTableAccessor("tc_table"); 
                AllConditionsTable = new AllConditionsTCTableVM(_tacResult, genetableAccessor, _settings.GetSubConfig("AllConditionsTableSubConfig"), currentContrast, contrastSelection.AllContrasts);
                // Sample signal export is offered only when the result has a sample reader.
                if (_tacResult.SampleReader != null)
                {
                    AllConditionsTable.ExportCommands.Add(new NamedGenericCommand("Export Sample Signals", () => GeneResultTabManager.ExportSampleSignals(AllConditionsTable, _tacResult, _sampleTableTab)));
                }

                AllConditionsTable.ExportCommands.Add(new NamedGenericCommand("Export...", () => GeneResultTabManager.ExportAdvance(AllConditionsTable, _tacResult, _sampleTableTab)));
                AllConditionsTable.Initialize();
                AllConditionsTableTab = new TCTableTabVM(_tacResult, contrastSelection, AllConditionsTable, "Gene Table");
            }

            // Both plots need sample signals, so each is built only when the result has a sample
            // reader and the sample table tab and its table exist; otherwise the property stays
            // null.
            if (AllConditionsProbesetDetailTab == null && _tacResult.SampleReader != null && _sampleTableTab != null && _sampleTableTab.Table != null)
            {
                // Reads the gene table built above together with the sample table.
                AllConditionsProbesetDetailTab = new ProbesetDetailTabVM(_tacResult, AllConditionsTable, _sampleTableTab.Table, _settings.GetSubConfig("ProbesetDetailSubConfig")) { TabIndex = 1 };
                AllConditionsProbesetDetailTab.Initialize();
            }

            if (AllConditionsClusterPlot == null && _tacResult.SampleReader != null && _sampleTableTab != null && _sampleTableTab.Table != null)
            {
                AllConditionsClusterPlot = new ClusteringPlotVM(_tacResult, AllConditionsTable, _sampleTableTab.Table, this._settings.GetSubConfig("AllConditionsClusteringPlotSubConfig"), "Hierarchical Clustering") { TabIndex = 1 };
                AllConditionsClusterPlot.Initialize();
            }
            // Tabs are added in this order on every call, even when a plot or the sample tab is
            // still null because its conditions were not met.
            AddTab(AllConditionsTableTab);
            AddTab(this._sampleTableTab);
            AddTab(AllConditionsProbesetDetailTab);
            AddTab(AllConditionsClusterPlot);
        }

        /// <summary>
        /// Dependents go first: the plots and the table tab are disposed before the table they were
        /// built from, and each property is nulled so LoadTabs creates them again.
        /// </summary>
        public override void UnloadTabs()
        {
            if (AllConditionsProbesetDetailTab != null)
            {
                AllConditionsProbesetDetailTab.Dispose();
                AllConditionsProbesetDetailTab = null;
            }

            if (AllConditionsClusterPlot != null)
            {
                AllConditionsClusterPlot.Dispose();
                AllConditionsClusterPlot = null;
            }

            if (AllConditionsTableTab != null)
            {
                AllConditionsTableTab.Dispose();
                AllConditionsTableTab = null;
            }

            if (AllConditionsTable != null)
            {
                AllConditionsTable.Dispose();
                AllConditionsTable = null;
            }
        }

        /// <summary>
        /// Performs the same teardown, in the same order, as UnloadTabs.
        /// </summary>
        public override void DisposeTabs()
        {
            if (AllConditionsProbesetDetailTab != null)
            {
                AllConditionsProbesetDetailTab.Dispose();
                AllConditionsProbesetDetailTab = null;
            }

            if (AllConditionsClusterPlot != null)
            {
                AllConditionsClusterPlot.Dispose();
                AllConditionsClusterPlot = null;
            }

            if (AllConditionsTableTab != null)
            {
                AllConditionsTableTab.Dispose();
                AllConditionsTableTab = null;
            }

            if (AllConditionsTable != null)
            {
                AllConditionsTable.Dispose();
                AllConditionsTable = null;
            }
        }

        public override void SaveTabs()
        {
            // SaveTab gets all three tabs even when some are null; the table is saved separately
            // and only if it exists.
            SaveTab(AllConditionsProbesetDetailTab, AllConditionsClusterPlot, AllConditionsTableTab);
            if (AllConditionsTable != null)
            {
                AllConditionsTable.Save();
            }
        }

        /// <summary>
        /// Has no effect before LoadTabs or after unloading; in that case LoadTabs later takes the
        /// contrast passed to it.
        /// </summary>
        public override void UpdateCurrentContrast(ContrastVM contrast)
        {
            if (AllConditionsTable != null)
            {
                AllConditionsTable.CurrentContrast = contrast;
            }
        }
        #endregion
    }
}
