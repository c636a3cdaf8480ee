/*
 * Presents a contrast sample table as a result tab. It holds the table view model and the shared
 * contrast selection given at construction. The tab's content comes from CreateNewView, while the
 * grid is exposed separately through TableView.
 */
using System.Windows;
using TACResources;
using TACResources.Table;

namespace TACViewerLibrary.Sample
{
    public class ContrastSampleTableTabVM : ResultTabVM
    {
        public ContrastSampleTableVM Table { get; private set; }
        public ContrastSelectionVM ContrastSelection { get; private set; }
        private FrameworkElement _tableView;
        public ContrastSampleTableTabVM(ContrastSampleTableVM table, ContrastSelectionVM contrastSelection)
            : base("Sample Table")
        {
            this.ContrastSelection = contrastSelection;
            this.Table = table;
        }

        protected override FrameworkElement CreateNewView()
        {
            return new ContrastSampleTableTabView();
        }

        public FrameworkElement TableView
        {
            get
            {
                // The grid view is built on first read with the table view model as its data
                // context, and every later read returns that same instance.
                if (_tableView == null)
                {
                    _tableView = new TableView()
                    {
                        DataContext = this.Table
                    };
                }
                return _tableView;
            }
        }
    }
}
