/*
 * Code-behind of the view that FCScatterPlotVM creates: Print hands VisualControl to PrintHelper,
 * and Save hands it to SaveImageHelper with the clicked menu item's Tag.
 */
using System.Windows;
using System.Windows.Controls;
using TACResources.Print;

namespace TACViewerLibrary.Graph.ScatterPlot
{
    public partial class FCScatterPlotView : UserControl
    {
        public FCScatterPlotView()
        {
            InitializeComponent();
        }

        void Print_Click(object sender, RoutedEventArgs e)
        {
            PrintHelper.Print(VisualControl, "TAC");
        }

        void Save_Click(object sender, RoutedEventArgs e)
        {
            var menu = sender as MenuItem;
            // Only a MenuItem carries the Tag used as the save argument, so any other sender is
            // ignored.
            if (menu == null)
                return;

            SaveImageHelper.SaveImage(VisualControl, menu.Tag as string);
        }
    }
}
