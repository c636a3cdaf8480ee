/*
 * Base for classes that build, load, unload, save and dispose groups of result tabs. They all
 * share one result, one settings object and one split tab collection passed in at construction.
 * The tab life cycle is left to subclasses. The helpers below skip null tabs, so subclasses can
 * pass tabs that were never created.
 */
using TACLibrary;
using TACLibrary.Config;
using TACResources.Table;
using TACResources.ViewModels;
using TACViewerLibrary.Sample;

namespace TACViewerLibrary
{
    public abstract class ResultTabManager
    {
        protected readonly TACLibrary.TACResult _tacResult;
        protected readonly TACLibrary.Config.ViewerSetting _settings;
        protected readonly TACResources.ViewModels.SplitTabCollectionVM _tabCollection;

        public abstract void LoadTabs(ContrastVM currentContrast, ContrastSelectionVM contrastSelection);

        public abstract void UnloadTabs();

        public abstract void DisposeTabs();

        public abstract void SaveTabs();

        public abstract void UpdateCurrentContrast(ContrastVM contrast);

        public ResultTabManager(TACLibrary.TACResult tacResult, TACLibrary.Config.ViewerSetting settings, TACResources.ViewModels.SplitTabCollectionVM tabCollection)
        {
            _tacResult = tacResult;
            _settings = settings;
            _tabCollection = tabCollection;
        }
        
        /// <summary>
        /// Takes any number of tabs in one call, and skips nulls instead of throwing.
        /// </summary>
        protected void SaveTab(params ResultTabVM[] tabs)
        {
            foreach (ResultTabVM tab in tabs)
            {
                if (tab != null)
                {
                    tab.Save();
                }
            }
        }

        /// <summary>
        /// Appends to the shared collection's AllTabs; a null tab is ignored.
        /// </summary>
        public void AddTab(ResultTabVM tab)
        {
            if (tab != null)
            {
                _tabCollection.AllTabs.Add(tab);
            }
        }
    }
}
