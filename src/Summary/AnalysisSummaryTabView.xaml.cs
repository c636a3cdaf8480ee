/*
 * Code-behind for the analysis summary tab's WPF view; it only loads the control's XAML.
 */
using System.Windows;
using System.Windows.Controls;

namespace TACViewerLibrary.Summary
{
    /// <summary>
    /// Interaction logic for AnalysisSummaryTabView.xaml
    /// </summary>
    public partial class AnalysisSummaryTabView : UserControl
    {
        public AnalysisSummaryTabView()
        {
            InitializeComponent();
        }
    }
}
