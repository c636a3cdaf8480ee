/*
 * Turns a click on a list item into a selection toggle on the custom graph dialog's view model.
 * Clicks whose sender or data contexts are of other types are ignored.
 */
using System.Windows;
using System.Windows.Controls;

namespace TACViewerLibrary.Sample
{
    /// <summary>
    /// Interaction logic for CustomGraphDialog.xaml
    /// </summary>
    public partial class CustomGraphDialog : UserControl
    {
        public CustomGraphDialog()
        {
            InitializeComponent();
        }
        private void ListBoxItemClicked(object sender, RoutedEventArgs e)
        {
            ListBoxItem item = sender as ListBoxItem;
            if (item == null)
                return;
            var vm = this.DataContext as CustomGraphDialogVM;
            var columnVM = item.DataContext as CustomGraphColumnVM;
            if (columnVM == null || vm == null)
                return;
            // A selected column is removed from the selection, and an unselected one is appended
            // to the end of the selection order.
            if (columnVM.IsSelected)
            {
                vm.Unselect(columnVM);
            }
            else
            {
                vm.Select(columnVM);
            }
            // The event is marked handled only after a toggle, so later routed handlers skip it.
            e.Handled = true;
        }
    }
}
