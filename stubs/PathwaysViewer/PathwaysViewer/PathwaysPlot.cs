// Replacement for the outside library PathwaysViewer: only the members the project calls, written
// from the callers.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Media;
using GPML;
using Pathways;
using Pathways.UI;

namespace PathwaysViewer
{
	/// <summary>
	/// The pathway viewer: a filtered, sorted list of pathways on the left and the selected
	/// pathway drawn on the right, decorated by the configured plugins. The list items are drawn
	/// by the host's DataTemplate for the item type, found in the host's resources.
	/// </summary>
	public class PathwaysPlot : UserControl
	{
		private readonly ObservableCollection<IPathwayListItem> _items = new ObservableCollection<IPathwayListItem>();
		private readonly ListCollectionView _view;
		private readonly ListBox _list;
		private readonly TextBox _search = new TextBox { Margin = new Thickness(2) };
		private readonly ComboBox _sortBy = new ComboBox { Margin = new Thickness(2) };
		private readonly Slider _zoom = new Slider { Minimum = 0.25, Maximum = 4, Value = 1, Margin = new Thickness(2) };
		private readonly PathwayCanvas _canvas = new PathwayCanvas { Background = Brushes.White, Width = 0, Height = 0 };
		private readonly AdornerDecorator _board;

		public PathwaysPlot()
		{
			_view = new ListCollectionView(_items) { Filter = item => Configuration.PathwaysListFilters.Accepts((IPathwayListItem)item, _search.Text) };
			_list = new ListBox { ItemsSource = _view, HorizontalContentAlignment = HorizontalAlignment.Stretch };
			ScrollViewer.SetHorizontalScrollBarVisibility(_list, ScrollBarVisibility.Disabled);
			_list.SelectionChanged += async (s, e) => await LoadDocumentAsync(_list.SelectedItem as IPathwayListItem);
			_search.TextChanged += (s, e) => _view.Refresh();
			_sortBy.SelectionChanged += (s, e) => ApplySort();
			Configuration.PathwaysListFilters.FilteringComplete += (s, e) => Dispatcher.Invoke(_view.Refresh);
			_board = new AdornerDecorator { Child = _canvas, LayoutTransform = new ScaleTransform() };
			BindingOperations.SetBinding(_board.LayoutTransform, ScaleTransform.ScaleXProperty, new Binding("Value") { Source = _zoom });
			BindingOperations.SetBinding(_board.LayoutTransform, ScaleTransform.ScaleYProperty, new Binding("Value") { Source = _zoom });

			var listPanel = new DockPanel();
			DockPanel.SetDock(_search, Dock.Top);
			DockPanel.SetDock(_sortBy, Dock.Top);
			listPanel.Children.Add(_search);
			listPanel.Children.Add(_sortBy);
			listPanel.Children.Add(_list);
			var boardPanel = new DockPanel();
			DockPanel.SetDock(_zoom, Dock.Top);
			boardPanel.Children.Add(_zoom);
			boardPanel.Children.Add(new ScrollViewer { Content = _board, HorizontalScrollBarVisibility = ScrollBarVisibility.Auto });
			var grid = new Grid();
			grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(300) });
			grid.ColumnDefinitions.Add(new ColumnDefinition());
			Grid.SetColumn(boardPanel, 1);
			grid.Children.Add(listPanel);
			grid.Children.Add(boardPanel);
			Content = grid;
		}

		public PathwaysViewerConfiguration Configuration { get; } = new PathwaysViewerConfiguration();

		/// <summary>
		/// The document drawn now, or null.
		/// </summary>
		public PathwayDocument Document { get; private set; }

		/// <summary>
		/// The listed items that pass the filters, in display order.
		/// </summary>
		public IEnumerable<IPathwayListItem> DisplayedPathways => _view.Cast<IPathwayListItem>().ToList();

		public event EventHandler PathwayDocumentLoaded;
		public event EventHandler PathwayDocumentUnloaded;
		public event LoadingFailedEventHandler LoadingFailed;

		/// <summary>
		/// Fills the list from the configured data source, then reads every item's document info.
		/// </summary>
		public async Task ListPathwaysAsync()
		{
			_search.ToolTip = "Search by " + string.Join(", ", Configuration.FilterBy);
			_sortBy.ItemsSource = Configuration.SortBy.Where(s => s.IsSelectable).ToList();
			_sortBy.SelectedIndex = 0;
			IEnumerable<IPathwayListItem> items = await Configuration.ViewerDataSource.GetItemsAsync();
			_items.Clear();
			foreach (IPathwayListItem item in items)
				_items.Add(item);
			await Task.WhenAll(_items.ToList().Select(LoadItemAsync));
			_view.Refresh();
		}

		public void DeleteItem(IPathwayListItem item)
		{
			_items.Remove(item);
		}

		public void EnsureVisible(IPathwayListItem item)
		{
			_list.ScrollIntoView(item);
		}

		/// <summary>
		/// The shown pathway for export; it can be called from any thread.
		/// </summary>
		public PathwayExportData ExportCurrentPathway()
		{
			return Dispatcher.Invoke(() => new PathwayExportData(_canvas, AdornerLayer.GetAdornerLayer(_canvas), _list, _zoom.Value));
		}

		private async Task LoadItemAsync(IPathwayListItem item)
		{
			try
			{
				await item.LoadAsync();
			}
			catch (Exception e)
			{
				LoadingFailed?.Invoke(e);
			}
		}

		/// <summary>
		/// Selected key first, the other keys after it.
		/// </summary>
		private void ApplySort()
		{
			var selected = _sortBy.SelectedItem as SortByProperty;
			_view.SortDescriptions.Clear();
			foreach (SortByProperty sort in Configuration.SortBy.OrderBy(s => s == selected ? 0 : 1))
				_view.SortDescriptions.Add(new SortDescription(sort.PropertyName, sort.Direction));
		}

		private async Task LoadDocumentAsync(IPathwayListItem item)
		{
			UnloadDocument();
			if (item == null || item.PathwayDocumentInfo == null)
				return;
			try
			{
				PathwayDocument document = await new PathwayDocumentReader(item.PathwayDocumentInfo.PathwayInfo).ReadDocumentAsync();
				if (_list.SelectedItem != item)
					return;
				Document = document;
				List<FrameworkElement> controls = _canvas.Show(document, Configuration.BiopaxReferenceDisplayFunc);
				foreach (var plugin in Configuration.Plugins)
					plugin.OnDocumentLoad(document, controls);
				PathwayDocumentLoaded?.Invoke(this, EventArgs.Empty);
			}
			catch (Exception e)
			{
				LoadingFailed?.Invoke(e);
			}
		}

		private void UnloadDocument()
		{
			if (Document == null)
				return;
			foreach (var plugin in Configuration.Plugins)
				plugin.OnDocumentUnload(Document);
			_canvas.Clear();
			Document = null;
			PathwayDocumentUnloaded?.Invoke(this, EventArgs.Empty);
		}
	}
}
