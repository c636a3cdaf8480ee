using System.Windows;
using System.Windows.Controls;

namespace TACViewerLibrary.TC
{
    /// <summary>
    /// Interaction logic for TCTableTabView.xaml
    /// </summary>
    public partial class TCTableTabView : UserControl
    {
        /// <summary>
        /// Builds the visual tree declared in the XAML; the data context is supplied by the owning
        /// tab.
        /// </summary>
        public TCTableTabView()
        {
            InitializeComponent();
        }
    }
}
