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
        /// Creates the empty grid view of the target mapping.
        /// </summary>
        public TargetMappingView()
        {
            InitializeComponent();
        }
    }
}
