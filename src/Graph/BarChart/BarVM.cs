/*
 * Data for one bar: its value, fill brush and optional legend group. BAR_HEIGHT is the per-bar
 * height BarItemVM uses.
 */
using System.Windows.Media;
using TACResources.ViewModels;

namespace TACViewerLibrary.Graph.BarChart
{
    public class BarVM : BaseVM
    {
        public const double BAR_HEIGHT = 13;

        public double Value { get; set; }

        /// <summary>
        /// Color of the bar.
        /// </summary>
        public Brush Color { get; set; }

        public string GroupName { get; set; }
    }
}
