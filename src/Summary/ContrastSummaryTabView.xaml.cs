/*
 * Code-behind for the contrast summary tab's WPF view; it only loads the control's XAML.
 */
using System.Windows;
using System.Windows.Controls;

namespace TACViewerLibrary.Summary
{
    /// <summary>
    /// Interaction logic for ContrastSummaryTabView.xaml
    /// </summary>
    public partial class ContrastSummaryTabView : UserControl
    {
        public ContrastSummaryTabView()
        {
            InitializeComponent();
        }
    }
}
