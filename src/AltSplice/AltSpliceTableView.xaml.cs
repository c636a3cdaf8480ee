using System.Windows.Controls;

namespace TACViewerLibrary.AltSplice
{
    /// <summary>
    /// Interaction logic for AltSpliceTableView.xaml
    /// </summary>
    public partial class AltSpliceTableView : UserControl
    {
        public AltSpliceTableView()
        {
            InitializeComponent();
        }
    }
}
