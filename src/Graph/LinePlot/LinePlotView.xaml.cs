/*
 * Code-behind for the line plot view. It prints and saves the element named VisualControl from the
 * toolbar and keeps list boxes without a selection.
 */
using System.Windows;
using System.Windows.Controls;
using TACLibrary;
using TACResources.ViewModels;
using TACResources;
using TACResources.Table;
using TACResources.Print;

namespace TACViewerLibrary.Graph.LinePlot
{
    public partial class LinePlotView : UserControl
    {
        public LinePlotView()
        {
            InitializeComponent();
        }
        private void ListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ListBox view = sender as ListBox;
            // Any selection is cleared at once, so the list only displays items.
            if (view != null && view.SelectedIndex != -1)
                view.SelectedIndex = -1;
        }

        #region Toolbar

        private void Print_Click(object sender, RoutedEventArgs e)
        {
            PrintHelper.Print(VisualControl, "TAC");
        }
        private void Save_Click(object sender, RoutedEventArgs e)
        {
            MenuItem item = sender as MenuItem;
            if (item == null)
                return;
            // The menu item's Tag string is passed to SaveImageHelper, so each menu entry sets its
            // own value.
            SaveImageHelper.SaveImage(VisualControl, item.Tag as string);
        }

        #endregion
    }
}
