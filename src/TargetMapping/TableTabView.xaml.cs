using System.Windows;
using System.Windows.Controls;

namespace TACViewerLibrary.TargetMapping
{
    /// <summary>
    /// Interaction logic for TableTabView.xaml
    /// </summary>
    public partial class TableTabView : UserControl
    {
        /// <summary>
        /// Creates the view of a table tab: its table.
        /// </summary>
        public TableTabView()
        {
            InitializeComponent();
        }
    }
}
