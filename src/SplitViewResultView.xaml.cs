using System.Windows;
using System.Windows.Controls;
using TACResources.ViewModels;

namespace TACViewerLibrary
{
	/// <summary>
	/// View of a split result view: its tabs in two panes laid out by the split mode.
	/// </summary>
	public partial class SplitViewResultView : UserControl
	{
		public SplitViewResultView()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Shows the tab whose header was right-clicked in its own window.
		/// </summary>
		private void PopOut_Click(object sender, RoutedEventArgs e)
		{
			var vm = DataContext as SplitViewResultVM;
			var tab = (sender as FrameworkElement)?.DataContext as TabVM;
			if (vm != null && tab != null)
				vm.TabCollection.PopOut(tab);
		}
	}
}
