using System.Windows;
using System.Windows.Controls;
using TACResources.Print;

namespace TACViewerLibrary.Graph.BoxPlot
{
	/// <summary>
	/// View of the signal box plot: the boxes of each sample with its label below.
	/// </summary>
	public partial class SignalBoxPlotView : UserControl
	{
		public SignalBoxPlotView()
		{
			InitializeComponent();
		}

		private void Print_Click(object sender, RoutedEventArgs e)
		{
			PrintHelper.Print(VisualControl, "TAC");
		}

		private void Save_Click(object sender, RoutedEventArgs e)
		{
			MenuItem item = sender as MenuItem;
			if (item == null)
				return;
			SaveImageHelper.SaveImage(VisualControl, item.Tag as string);
		}
	}
}
