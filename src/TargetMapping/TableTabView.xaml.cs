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
        /// Creates the empty grid view of a table tab.
        /// </summary>
        public TableTabView()
        {
            InitializeComponent();
        }
    }
}
