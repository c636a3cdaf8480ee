/*
 * A context menu for one column linkage in the clustering plot. Its two items forward that linkage
 * to the view model, one to select the cluster and one to swap it. Both do nothing when no view
 * model was given.
 */
using System.Windows;
using System.Windows.Controls;

namespace TACViewerLibrary.Graph.ClusteringPlot
{
    public partial class ColumnClusterContextMenu : ContextMenu
    {
        private readonly ClusteringPlotVM _vm;
        private readonly ClusterLinkage _cluster;

        public ColumnClusterContextMenu(ClusteringPlotVM vm, ClusterLinkage cluster)
        {
            InitializeComponent();
            _vm = vm;
            _cluster = cluster;
        }

        private void SelectCluster_Click(object sender, RoutedEventArgs e)
        {
            if (_vm != null)
            {
                _vm.OnColsClusterClicked(_cluster);
            }
        }

        private void SwapCluster_Click(object sender, RoutedEventArgs e)
        {
            if (_vm != null)
            {
                _vm.SwapColCluster(_cluster);
            }
        }
    }
}
