/*
 * Holds the data for a horizontal bar chart: a title, a list of named items that each carry bars,
 * a shared value range and a legend mapping group names to brushes. AutoCreateLegendAndAssignColor
 * colors only the bars present when it runs, so it belongs after the bars are added. CreateView
 * wraps the model in a BarChartView. CreateImage lays that view out at its natural size and
 * renders it through SaveImageHelper.
 */
using System.Collections.Generic;
using TACResources;
using TACResources.Graph;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using TACResources.Print;
using TACResources.ViewModels;

namespace TACViewerLibrary.Graph.BarChart
{
    public class BarChartVM : BaseVM
    {
        public List<BarItemVM> Collection { get; private set; }
        public string Title { get; private set; }

        public GraphRange Range
        {
            get { return _range; }
            // Raises the change notification on every set, even when the value is the same.
            set { _range = value; OnPropertyChanged("Range"); }
        }
        private GraphRange _range = new GraphRange(0, 1);

        public Dictionary<string, Brush> Legends { get; private set; }


        public BarChartVM(string title)
        {
            Title = title;
            Collection = new List<BarItemVM>();
            Legends = new Dictionary<string, Brush>();
        }

        public void AutoCreateLegendAndAssignColor()
        {
            // index + Legends.Count equals the number of groups added during this call. The first
            // new group therefore gets color 0, the next color 1, and so on. For example, with 2
            // existing legends, index is -2 and the first new group uses IndexToColor2(0).
            int index = -Legends.Count;

            foreach (var item in Collection)
            {
                foreach (var bar in item.Bars)
                {
                    // Bars with no group get a neutral gray fill and no legend entry.
                    if (string.IsNullOrEmpty(bar.GroupName))
                    {
                        bar.Color = Brushes.Gainsboro;
                        continue;
                    }

                    Brush brush;
                    // Bars sharing a group name share one brush and one legend entry.
                    if (!Legends.TryGetValue(bar.GroupName, out brush))
                    {
                        brush = ResourceUtils.GetAlphaBlendedColor(ResourceUtils.IndexToColor2(index + Legends.Count), 0.5).ToBrush();
                        Legends[bar.GroupName] = brush;
                    }

                    bar.Color = brush;
                }
            }
        }
        
        public FrameworkElement CreateView()
        {
            return new BarChartView(this);
        }

        public BitmapSource CreateImage()
        {
            var content = CreateView();

            // Measuring against infinite space yields the view's natural size. Arranging at that
            // size and calling UpdateLayout completes layout before rendering, because the view is
            // never placed in a window.
            content.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
            content.Arrange(new Rect(content.DesiredSize));
            content.UpdateLayout();

            return SaveImageHelper.GetBitmapSource(content, 96, 0, 0);
        }
    }
}
