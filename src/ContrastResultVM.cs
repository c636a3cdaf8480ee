/*
 * Keeps a split-view result screen's tabs in step with the selected contrast, with tab sets for
 * two kinds of contrast: all-conditions and comparison. It listens to the selection's changing and
 * changed events. When the kind of contrast flips, it closes pop-outs, saves and unloads the old
 * kind's tabs before the change, then loads the new kind's tabs after it. When the kind stays the
 * same, it hands the change to a subclass hook instead. Initialize loads the first tab set, and
 * disposal detaches the handlers and drops the selection.
 */
using TACLibrary.Analysis;
using TACLibrary.Config;
using TACResources.Table;
using TACResources.ViewModels;
using TACViewerLibrary.Sample;

namespace TACViewerLibrary
{
    public abstract class ContrastResultVM
        : SplitViewResultVM
    {
        /// <summary>
        /// Stored once at construction and shared read-only with subclasses.
        /// </summary>
        protected readonly TACLibrary.TACResult _tacResult;

        protected TACViewerLibrary.Sample.ContrastSampleTableVM _sampleTable;

        public ContrastSelectionVM ContrastSelection { get; private set; }

        public ContrastSampleTableTabVM SampleTableTab { get; private set; }

        /// <summary>
        /// Yields null, not an exception, once disposal has cleared ContrastSelection.
        /// </summary>
        public ContrastVM CurrentContrast => ContrastSelection == null ? null : ContrastSelection.CurrentContrast;

        /// <summary>
        /// Called only when both contrasts are comparison kinds, so the comparison tabs stay loaded
        /// and only need updating.
        /// </summary>
        protected abstract void OnComparisonContrastChanged(ContrastVM prev, ContrastVM newContrast);

        /// <summary>
        /// Called only when both the old and the new contrast are AllConditions, so the loaded tabs
        /// stay and only need updating.
        /// </summary>
        protected abstract void OnAllConditionsContrastChanged(ContrastVM prev, ContrastVM newContrast);

        protected abstract void UnloadAllConditionsTabs();

        protected abstract void UnloadComparisonTabs();

        protected abstract void LoadAllConditionsTabs();

        protected abstract void LoadComparisonTabs();

        public ContrastResultVM(
            TACLibrary.TACResult tacResult,
            ContrastSelectionVM contrastSelection,
            ContrastSampleTableVM sampleTable,
            string title,
            ViewerSetting settings,
            SplitOption defaultSplitOption
            )
            : base(title, settings, defaultSplitOption)
        {
            _tacResult = tacResult;

            ContrastSelection = contrastSelection;
            _sampleTable = sampleTable;
            // The sample-table tab reads from the same selection object, so it follows the same
            // contrast as the other tabs.
            SampleTableTab = new ContrastSampleTableTabVM(_sampleTable, ContrastSelection);

            // These subscriptions keep the selection referring to this object until OnDispose
            // removes them.
            ContrastSelection.CurrentContrastChanging += this.CurrentContrastChanging;
            ContrastSelection.CurrentContrastChanged += this.CurrentContrastChanged;
        }

        /// <summary>
        /// Both contrasts are dereferenced here, so a null previous or new contrast would throw.
        /// </summary>
        private void CurrentContrastChanging(ContrastVM prev, ContrastVM newContrast)
        {
            // True only when exactly one side is AllConditions, meaning the tab set must be
            // swapped; for example, comparison to AllConditions is a swap, while one comparison to
            // another is not.
            if ((prev.ContrastType == ContrastType.AllConditions) != (newContrast.ContrastType == ContrastType.AllConditions))
            {
                // Pop-outs are closed and state saved before unloading, so nothing still shows or
                // holds edits from tabs about to be removed.
                TabCollection.CloseAllPopOuts();
                Save();
                // The kind changed, so a new AllConditions contrast means the outgoing tabs were
                // comparison tabs.
                if (newContrast.ContrastType == ContrastType.AllConditions)
                {
                    UnloadComparisonTabs();
                }
                else
                {
                    UnloadAllConditionsTabs();
                }
            }
        }

        private void CurrentContrastChanged(ContrastVM prev, ContrastVM newContrast)
        {
            // Same flip test as in CurrentContrastChanging; the matching unload has already run
            // there.
            if ((prev.ContrastType == ContrastType.AllConditions) != (newContrast.ContrastType == ContrastType.AllConditions))
            {
                if (newContrast.ContrastType == ContrastType.AllConditions)
                {
                    LoadAllConditionsTabs();
                }
                else
                {
                    LoadComparisonTabs();
                }
            }
            else if (newContrast.ContrastType == ContrastType.AllConditions)
            {
                OnAllConditionsContrastChanged(prev, newContrast);
            }
            else
            {
                OnComparisonContrastChanged(prev, newContrast);
            }
        }

        /// <summary>
        /// Tabs are loaded before base.Initialize so the base sees a filled tab collection; with no
        /// current contrast, no tab set is loaded.
        /// </summary>
        public override void Initialize()
        {
            if (CurrentContrast != null)
            {
                if (CurrentContrast.ContrastType == ContrastType.AllConditions)
                {
                    LoadAllConditionsTabs();
                }
                else
                {
                    LoadComparisonTabs();
                }
            }
            base.Initialize();
        }

        protected override void OnDispose()
        {
            // Each block nulls its reference after use, so a second dispose skips the work.
            if (SampleTableTab != null)
            {
                SampleTableTab.Dispose();
                SampleTableTab = null;
            }
            if (ContrastSelection != null)
            {
                // Detaching here stops the selection from calling back into a disposed view model.
                ContrastSelection.CurrentContrastChanging -= this.CurrentContrastChanging;
                ContrastSelection.CurrentContrastChanged -= this.CurrentContrastChanged;
                ContrastSelection = null;
            }

            base.OnDispose();
        }
    }
}
