/*
 * Split-view result holding two tabs, an analysis summary and a gene list at tab index 1, both
 * added to the tab collection when it is built. Saving saves each tab before the base save.
 * Disposing disposes and clears each tab before the base dispose.
 */
using TACLibrary;
using TACLibrary.Config;
using TACResources;
using TACResources.ViewModels;
using TACViewerLibrary.GeneList;

namespace TACViewerLibrary.Summary
{
    public class SummaryResultVM : SplitViewResultVM
    {
        public AnalysisSummaryTabVM AnalysisSummary { get; private set; }
        public GeneListTabVM GeneListTab { get; private set; }

        public SummaryResultVM(TACResult tacResult, ViewerSetting settings) : base("Summary View", settings, SplitOption.None)
        {
            AnalysisSummary = new AnalysisSummaryTabVM(tacResult);
            // The gene list reads its settings from the GeneListTabSubConfig sub-configuration of
            // the viewer settings.
            GeneListTab = new GeneListTabVM(tacResult, settings.GetSubConfig("GeneListTabSubConfig")) { TabIndex = 1 };

            TabCollection.AllTabs.Add(AnalysisSummary);
            TabCollection.AllTabs.Add(GeneListTab);
        }

        protected override void OnSave()
        {
            AnalysisSummary?.Save();
            GeneListTab?.Save();

            base.OnSave();
        }

        protected override void OnDispose()
        {
            if (AnalysisSummary != null)
            {
                AnalysisSummary.Dispose();
                AnalysisSummary = null;
            }

            if (GeneListTab != null)
            {
                GeneListTab.Dispose();
                GeneListTab = null;
            }

            base.OnDispose();
        }
    }
}
