using System;
using System.Windows;
using System.Windows.Controls;
using TACResources.Print;

namespace TACViewerLibrary.Graph.ClusteringPlot
{
	/// <summary>
	/// View of a clustering plot: dendrograms, labels, colour bar and the heat map, which zooms to
	/// the rows of a dragged rectangle.
	/// </summary>
	public partial class ClusteringPlotView : UserControl
	{
		public ClusteringPlotView()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Shows just the rows inside the dragged rectangle and scrolls to its top.
		/// </summary>
		private void Heatmap_ZoomRectCompleted(object sender, RoutedEventArgs e)
		{
			var vm = DataContext as ClusteringPlotVM;
			if (vm == null || vm.Data == null || !(e.OriginalSource is Rect))
				return;
			var rect = (Rect)e.OriginalSource;
			double itemHeight = _heatmap.ActualHeight / vm.Data.RowCount;
			if (itemHeight <= 0)
				return;
			double firstRow = rect.Top / itemHeight;
			vm.PercentageToShow = Math.Max(vm.MinPercentageToShow, rect.Height / itemHeight / vm.Data.RowCount);
			_heatmap.UpdateLayout();
			_scrollViewer.ScrollToVerticalOffset(firstRow * _heatmap.ActualHeight / vm.Data.RowCount);
		}

		/// <summary>
		/// The sample dendrogram opens its own cluster menu on a right-click; the view's Save/Print
		/// menu must not open over it and close it (the gene dendrogram marks the click handled).
		/// </summary>
		private void ColumnDendrogram_ContextMenuOpening(object sender, ContextMenuEventArgs e)
		{
			e.Handled = true;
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
