using System.Windows.Controls;

namespace TACViewerLibrary.Sample
{
    /// <summary>
    /// Interaction logic for SampleTableTabView.xaml
    /// </summary>
    public partial class SampleTableTabView : UserControl
    {
        /// <summary>
        /// Code-behind that only builds the XAML view for the sample table tab.
        /// </summary>
        public SampleTableTabView()
        {
            InitializeComponent();
        }
    } // End of class SampleTableTabView
}
