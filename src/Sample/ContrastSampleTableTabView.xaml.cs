/*
 * Code-behind for the sample table tab's view; it only loads its XAML content.
 */
using System.Windows;
using System.Windows.Controls;

namespace TACViewerLibrary.Sample
{
    /// <summary>
    /// Interaction logic for ContrastSampleTableTabView.xaml
    /// </summary>
    public partial class ContrastSampleTableTabView : UserControl
    {
        public ContrastSampleTableTabView()
        {
            InitializeComponent();
        }
    }
}
