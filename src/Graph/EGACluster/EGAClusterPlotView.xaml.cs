using System.Windows.Controls;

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
    }
}
