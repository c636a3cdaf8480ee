/*
 * Wraps a TC contrast table as a result tab whose title is chosen by the caller. It keeps the
 * table view model and the shared contrast selection for the tab's view to bind to, and it creates
 * that view through CreateNewView.
 */
using System.Windows;
using TACLibrary;
using TACLibrary.Annotation;
using TACLibrary.Config;
using TACLibrary.GeneList;
using TACLibrary.Table;
using TACResources;
using TACResources.Table;
using TACViewerLibrary.Annotations;
using TACViewerLibrary.Export;
using TACViewerLibrary.GeneList;

// Each tab has a table.

namespace TACViewerLibrary.TC
{
    public class TCTableTabVM : ResultTabVM
    {
        #region Constructor

        public TCTableTabVM(TACResult tacResult, ContrastSelectionVM contrastSelection, TCTableVM table, string title)
            : base(title)
        {
            this.ContrastSelection = contrastSelection;
            this.Table = table;
        }
        #endregion Constructor

        #region Public Properties
        public TCTableVM Table { get; private set; }
        public ContrastSelectionVM ContrastSelection { get; private set; }

        protected override FrameworkElement CreateNewView()
        {
            return new TCTableTabView();
        }
        #endregion Public Properties
    }
}
