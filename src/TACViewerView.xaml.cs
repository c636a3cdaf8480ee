using System.Windows.Controls;

namespace TACViewerLibrary
{
    /// <summary>
    /// Interaction logic for TACViewerView.xaml
    /// </summary>
    public partial class TACViewerView : UserControl
    {
        /// <summary>
        /// Host view whose content region shows the current result view.
        /// </summary>
        public TACViewerView()
        {
            InitializeComponent();
        }
    }
}
