using System.Windows.Controls;

namespace TACViewerLibrary.Graph.PCA
{
    /// <summary>
    /// Interaction logic for PCAPlotView.xaml
    /// </summary>
    public partial class PCAPlotView : UserControl
    {
        public PCAPlotView()
        {
            InitializeComponent();
        }
    }
}
