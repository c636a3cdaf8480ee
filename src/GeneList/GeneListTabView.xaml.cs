/*
 * Code-behind for a grid of gene lists. It copies the DataGrid's selection into each GeneListVM's
 * IsSelected flag and into the tab view model's SelectedGeneLists array, lets row-header clicks
 * toggle single rows, and makes select-all a toggle. The grid's item display is refreshed each
 * time the tab becomes visible.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;

namespace TACViewerLibrary.GeneList
{
	public partial class GeneListTabView : UserControl
	{
		public GeneListTabView()
		{
			InitializeComponent();
			// Refreshing on visibility makes the grid re-read items that changed while the tab was
			// hidden.
			IsVisibleChanged += GeneListTabView_IsVisibleChanged;
		}

		private void GeneListTabView_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			if (IsVisible && _dataGrid != null)
			{
				_dataGrid.Items.Refresh();
			}
		}

		private void OnRowHeaderClicked(object sender, MouseButtonEventArgs e)
		{
			// Marking the event handled first stops it from routing further, even when the early
			// returns below are taken.
			e.Handled = true;
			var element = sender as FrameworkElement;
			if (element == null || _dataGrid == null)
				return;

			GeneListVM rowVM = element.DataContext as GeneListVM;
			if (rowVM == null)
				return;

			// Toggles only the clicked row and leaves the other selected rows as they are.
			if (!rowVM.IsSelected)
				_dataGrid.SelectedItems.Add(rowVM);
			else
				_dataGrid.SelectedItems.Remove(rowVM);
		}

		private void _dataGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			var vm = DataContext as GeneListTabVM;
			if (vm == null || _dataGrid == null)
				return;

			// Every flag is cleared first, so rows that were just deselected lose their flag. Grid
			// items that are not GeneListVM are skipped.
			foreach (var rvm in vm.Collection)
				rvm.IsSelected = false;

			var selectedVMs = new List<GeneListVM>(_dataGrid.SelectedItems.Count);
			foreach (var s in _dataGrid.SelectedItems)
			{
				var rvm = s as GeneListVM;
				if (rvm != null)
				{
					rvm.IsSelected = true;
					selectedVMs.Add(rvm);
				}
			}

			vm.SelectedGeneLists = selectedVMs.ToArray();
		}

		/// <summary>
		/// Toggles between all and none. With 5 items and 2 selected it selects all 5; with 5 of 5
		/// selected it clears. An empty grid takes the clear branch.
		/// </summary>
		private void SelectAll_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			if (_dataGrid != null)
			{
				if (_dataGrid.Items.Count != _dataGrid.SelectedItems.Count)
				{
					_dataGrid.SelectAll();
				}
				else
				{
					_dataGrid.SelectedItems.Clear();
				}
			}
		}
	}
}
