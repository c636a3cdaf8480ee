/*
 * A tab that holds a table view model under a title. Its view is a new TableTabView, created each
 * time one is requested.
 */
using System.Windows;
using System.Windows.Controls;
using TACResources.Table;
using TACResources.ViewModels;

namespace TACViewerLibrary.TargetMapping
{
    public class TableTabVM : TabVM
    {
        public TableVM Table { get; private set; }

        public TableTabVM(TableVM table, string title) : base(title)
        {
            this.Table = table;
        }

        protected override FrameworkElement CreateNewView()
        {
            return new TableTabView();
        }
    }
}
