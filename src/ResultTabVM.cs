/*
 * Base class for result tabs, whose Save runs an overridable OnSave hook that does nothing unless
 * a subclass overrides it.
 */
using Microsoft.Win32;

using TACLibrary;
using TACLibrary.Config;
using TACResources.Table;
using TACResources.ViewModels;

namespace TACViewerLibrary
{
    public abstract class ResultTabVM
        : TabVM
    {
        public ResultTabVM(string title)
            : base(title)
        {
        }

        protected virtual void OnSave()
        {
            // Do nothing by default
        }

        /// <summary>
        /// Public entry point for saving, so a manager can save a tab without knowing its concrete
        /// type.
        /// </summary>
        public void Save()
        {
            OnSave();
        }
    }
}
