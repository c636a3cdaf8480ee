using System.Windows;
using System.Windows.Controls;

namespace TACViewerLibrary.TargetMapping
{
    /// <summary>
    /// Interaction logic for TargetMappingView.xaml
    /// </summary>
    internal partial class TargetMappingView : UserControl
    {
        /// <summary>
        /// Creates the view of the target mapping: the target file and the network.
        /// </summary>
        public TargetMappingView()
        {
            InitializeComponent();
        }
    }
}
