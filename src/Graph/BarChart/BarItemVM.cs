/*
 * One labeled row of a bar chart and its bars. Height is the bar count times BAR_HEIGHT plus the 2
 * px top and bottom margins, so two bars give 2×13+4 = 30.
 */
using System.Collections.Generic;
using System.Windows;
using TACResources.ViewModels;

namespace TACViewerLibrary.Graph.BarChart
{
    public class BarItemVM : BaseVM
    {
        public static readonly Thickness BAR_ITEM_MARGIN = new Thickness(0, 2, 0, 2);

        public string Name { get; private set; }
        public List<BarVM> Bars { get; private set; }


        public BarItemVM(string name)
        {
            Name = name;
            Bars = new List<BarVM>(1);
        }


        public double Height
        {
            get { return Bars.Count * BarVM.BAR_HEIGHT + BAR_ITEM_MARGIN.Top + BAR_ITEM_MARGIN.Bottom; }
        }
    }
}
