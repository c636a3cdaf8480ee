using System.Windows;

namespace TACViewerLibrary.Graph.ClusteringPlot
{
    /// <summary>
    /// Interaction logic for GeneClusterContextMenu.xaml
    /// </summary>
    public partial class GeneClusterContextMenu
    {
        /// <summary>
        /// View model.
        /// </summary>
        private readonly ClusteringPlotVM _vm;


        /// <summary>
        /// Clusters.
        /// </summary>
        private readonly ClusterLinkage _cluster;


        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="vm">View model.</param>
        /// <param name="cluster">Cluster.</param>
        public GeneClusterContextMenu(ClusteringPlotVM vm, ClusterLinkage cluster)
        {
            InitializeComponent();
            _vm = vm;
            _cluster = cluster;
        }


        /// <summary>
        /// Handler for cluster select click.
        /// </summary>
        /// <param name="sender">Event sender.</param>
        /// <param name="e">Event information.</param>
        private void SelectCluster_Click(object sender, RoutedEventArgs e)
        {
            if (_vm != null)
            {
                // A null view model makes both menu items do nothing.
                _vm.OnRowsClusterClicked(_cluster);
            }
        }


        /// <summary>
        /// Handler for cluster direction change click.
        /// </summary>
        /// <param name="sender">Event sender.</param>
        /// <param name="e">Event information.</param>
        private void SwapCluster_Click(object sender, RoutedEventArgs e)
        {
            if (_vm != null)
            {
                // The swap is applied to the row cluster this menu was opened for.
                _vm.SwapRowCluster(_cluster);
            }
        }
    }
}
