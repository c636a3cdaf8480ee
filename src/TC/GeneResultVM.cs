/*
 * Gene View result view model that creates a comparison tab manager and an all-conditions tab
 * manager over one shared tab collection and sample table tab, and forwards loading, contrast
 * changes, unloading, saving and disposal to them. Loading and contrast changes go only to the
 * manager for the active mode, while unloading, saving and disposal reach both. The file also
 * supplies color-scale cell backgrounds for signal and group-average columns.
 */
using System.Windows.Media;
using TACViewerLibrary.Graph.ChrSummary;
using TACViewerLibrary.Graph.ClusteringPlot;
using TACViewerLibrary.Graph.ProbesetDetail;
using TACViewerLibrary.Graph.ScatterPlot;
using TACViewerLibrary.Graph.WikiPathways;
using TACResources;
using ColorScale = TACResources.ColorScale;
using TACResources.Table;
using TACResources.ViewModels;
using TACLibrary;
using TACViewerLibrary.Export;
using TACViewerLibrary.AllConditions;

namespace TACViewerLibrary.TC
{
    public class GeneResultVM : ContrastResultVM
	{
        #region Properties
        public ResultTabManager ComparisonTabManager { get; private set; }
		public ResultTabManager AllConditionsTabManager { get; private set; }
		#endregion

		#region Constructor
		/// <summary>
		/// Creates a new instance of the GeneResultVM class.
		/// </summary>
		/// <param name="tacResult"></param>
		/// <param name="settings"></param>
		/// <param name="contrastSelection"></param>
		/// <param name="sampleTable"></param>
		public GeneResultVM(TACLibrary.TACResult tacResult, TACLibrary.Config.ViewerSetting settings, ContrastSelectionVM contrastSelection, Sample.ContrastSampleTableVM sampleTable)
			: base(tacResult, contrastSelection, sampleTable, "Gene View", settings, SplitOption.Separate)
		{
			// TabCollection and SampleTableTab are set by the base constructor by this point; both
			// managers share them.
			ComparisonTabManager = new GeneResultTabManager(tacResult, settings, TabCollection, SampleTableTab);
			AllConditionsTabManager = new AllConditionsTCTabManager(tacResult, settings, TabCollection, SampleTableTab);
		}
		#endregion

		#region Methods
		protected override void LoadAllConditionsTabs()
		{
			if (AllConditionsTabManager != null)
				AllConditionsTabManager.LoadTabs(CurrentContrast, ContrastSelection);
		}

		protected override void OnAllConditionsContrastChanged(ContrastVM prev, ContrastVM newContrast)
		{
			if (AllConditionsTabManager != null)
				AllConditionsTabManager.UpdateCurrentContrast(CurrentContrast);
		}

		/// <summary>
		/// Clears the shared tab collection first, then unloads both managers, so switching mode
		/// removes both sets of tabs.
		/// </summary>
		private void UnloadTabs()
		{
            ResourceUtils.ClearObservableCollection(TabCollection.AllTabs);

            if (ComparisonTabManager != null)
                ComparisonTabManager.UnloadTabs();
            if (AllConditionsTabManager != null)
                AllConditionsTabManager.UnloadTabs();
		}

		protected override void OnComparisonContrastChanged(ContrastVM prev, ContrastVM newContrast)
		{
			if (ComparisonTabManager != null)
				ComparisonTabManager.UpdateCurrentContrast(CurrentContrast);
		}
		protected override void LoadComparisonTabs()
		{
			if (ComparisonTabManager != null)
				ComparisonTabManager.LoadTabs(CurrentContrast, ContrastSelection);
		}
		private void ExportSampleSignals(TableVM table)
		{
			if (table == null)
				return;

			TableExporter.Export(table, _tacResult, SampleTableTab?.Table, false, false, false, ExportColumnOption.SampleSignalsOnly, false, false, false, false, false);
		}
		protected override void UnloadComparisonTabs()
		{
			UnloadTabs();
		}

		protected override void UnloadAllConditionsTabs()
		{
			UnloadTabs();
		}

		/// <summary>
		/// Both managers save before the base class saves.
		/// </summary>
		protected override void OnSave()
		{
            if (ComparisonTabManager != null)
                ComparisonTabManager.SaveTabs();
            if (AllConditionsTabManager != null)
                AllConditionsTabManager.SaveTabs();
            
            base.OnSave();
		}
		/// <summary>
		/// Pop-out windows are closed and the shared collection emptied before the managers dispose
		/// the tab objects it held.
		/// </summary>
		protected override void OnDispose()
		{
            if (TabCollection != null)
            TabCollection.CloseAllPopOuts();

            ResourceUtils.ClearObservableCollection(TabCollection.AllTabs);

            if (ComparisonTabManager != null)
                ComparisonTabManager.DisposeTabs();
            if (AllConditionsTabManager != null)
                AllConditionsTabManager.DisposeTabs();
            
            base.OnDispose();
		}
		#endregion
	}

    public static class TCCellBackgroundHelper
    {
        /// <summary>
        /// Chooses a background scale from the column type; any column that is neither a signal nor
        /// a group average gets null.
        /// </summary>
        public static CellBackgroundConverter GetBackground(ColumnVM column)
        {
            if (column.ColumnType == TACLibrary.Table.TableColumnType.Signal)
            {
                // Signal cells shade from 30% red through white to 30% green, with -4 and 4 passed
                // as both pairs of bounds.
                double percentAlpha = 30.0 / 100.0;
                float bigLogChange = 4.0f;
                return new FloatColorScaleBackgroundConverter(new ColorScale.FloatColorScaleVM(
                     ResourceUtils.GetAlphaColor(Colors.Red, percentAlpha),
                             Colors.White,
                  ResourceUtils.GetAlphaColor(Colors.Green, percentAlpha), 0.5f, false, true, false, -bigLogChange, bigLogChange, -bigLogChange, bigLogChange, true), column.GetFloatValueRetriever());
            }
            else if (TACLibrary.ColumnKeys_Analysis.Group_Avg.IsGroupAvgColumn(column.ColumnID.ColumnKey))
            {
                // Group-average cells shade from 30% blue through white to 30% yellow over the
                // fixed range 5 to 8.
                double percentAlpha = 30.0 / 100.0;
                return new FloatColorScaleBackgroundConverter(new ColorScale.FloatColorScaleVM(
                     ResourceUtils.GetAlphaColor(ResourceUtils.ALT_SPLICE_SIGNAL_BLUE, percentAlpha),
                             Colors.White,
                  ResourceUtils.GetAlphaColor(Colors.Yellow, percentAlpha), 0.5f, false, false, false, 5.0f, 8.0f, 5.0f, 8.0f, false), column.GetFloatValueRetriever());
            }
            else
                return null;
        }
    }
}
