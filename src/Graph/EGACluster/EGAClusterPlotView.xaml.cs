/*
 * Code-behind for the cluster plot view: Print passes the VisualControl element to the print
 * helper, and Save writes it through the image helper with the clicked menu item's Tag as a
 * string.
 */
using System.Windows;
using System.Windows.Controls;
using TACResources.Print;

namespace TACViewerLibrary.Graph.EGACluster
{
    /// <summary>
    /// Interaction logic for EGAClusterPlotView.xaml
    /// </summary>
    public partial class EGAClusterPlotView : UserControl
    {
        public EGAClusterPlotView()
        {
            InitializeComponent();
        }

        private void Print_Click(object sender, RoutedEventArgs e)
        {
            PrintHelper.Print(VisualControl, "TAC");
        }

        private void Save_Click(object sender, RoutedEventArgs e)
        {
            MenuItem m = sender as MenuItem;
            // A click from anything other than a MenuItem is ignored.
            if (m == null)
                return;

            SaveImageHelper.SaveImage(VisualControl, m.Tag as string);
        }
    }
}
