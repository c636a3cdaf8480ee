/*
 * Fills the bar chart view from a BarChartVM once, at construction: title, item names, bars and
 * legend. Range is copied, not bound, so later changes to the view model's Range do not reach an
 * existing view.
 */
using System.Windows;
using System.Windows.Controls;
using TACResources.Graph;

namespace TACViewerLibrary.Graph.BarChart
{
    /// <summary>
    /// Interaction logic for BarChartView.xaml
    /// </summary>
    public partial class BarChartView : UserControl
    {
        public BarChartView(BarChartVM barChart)
        {
            InitializeComponent();


            Range = barChart.Range;
            titleTextBlock.Text = barChart.Title;
            namesItemsControl.ItemsSource = barChart.Collection;
            barsItemsControl.ItemsSource = barChart.Collection;
            legendItemsControl.ItemsSource = barChart.Legends;
        }


        public static readonly DependencyProperty RangeProperty = DependencyProperty.Register(
            "Range", typeof(GraphRange), typeof(BarChartView), new FrameworkPropertyMetadata(GraphRange.Default, FrameworkPropertyMetadataOptions.AffectsRender));

        public GraphRange Range
        {
            get { return (GraphRange)GetValue(RangeProperty); }
            set { SetValue(RangeProperty, value); }
        }
    }
}
