using System.Windows;
using System.Windows.Controls;

namespace TACViewerLibrary.GeneList
{
    /// <summary>
    /// Interaction logic for VennDiagram2.xaml
    /// </summary>
    public partial class VennDiagram2 : UserControl
    {
        /// <summary>
        /// Builds the control from its XAML.
        /// </summary>
        public VennDiagram2()
        {
            InitializeComponent();
        }
    }
}
