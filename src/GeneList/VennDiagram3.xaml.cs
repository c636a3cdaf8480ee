using System.Windows;
using System.Windows.Controls;

namespace TACViewerLibrary.GeneList
{
    /// <summary>
    /// Interaction logic for VennDiagram3.xaml
    /// </summary>
    public partial class VennDiagram3 : UserControl
    {
        /// <summary>
        /// Builds the control from its XAML.
        /// </summary>
        public VennDiagram3()
        {
            InitializeComponent();
        }
    }
}
