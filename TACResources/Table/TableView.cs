using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using TACResources.ViewModels;

namespace TACResources.Table
{
	/// <summary>
	/// Shows a <see cref="TableVM"/> (its DataContext) in a DataGrid: the table's columns in their order
	/// and visibility, its filtered and sorted rows, the selection kept with the table's
	/// <see cref="RowCollection"/>; above it the views, filter, comment, export and custom buttons.
	/// </summary>
	public class TableView : UserControl
	{
		/// <summary>
		/// The DataGrid that shows the rows; the grid is rebuilt in place for each table rather
		/// than replaced.
		/// </summary>
		private readonly DataGrid _grid;
		private readonly WrapPanel _toolBar;
		/// <summary>
		/// One context menu shared by every row; it is rebuilt each time it opens, for the row it
		/// was opened on.
		/// </summary>
		private readonly ContextMenu _rowMenu = new ContextMenu();
		private TableVM _table;
		/// <summary>
		/// Set while selection is being copied in either direction between the grid and the table's
		/// RowCollection, so that the change this causes on the other side is not copied back.
		/// </summary>
		private bool _syncingSelection;

		public TableView()
		{
			_grid = new DataGrid
			{
				AutoGenerateColumns = false,
				IsReadOnly = true,
				SelectionMode = DataGridSelectionMode.Extended,
				SelectionUnit = DataGridSelectionUnit.FullRow,
				CanUserReorderColumns = false,
				HeadersVisibility = DataGridHeadersVisibility.Column,
				GridLinesVisibility = DataGridGridLinesVisibility.Vertical,
				VerticalGridLinesBrush = TableConstants.CellBorderBrush,
				EnableRowVirtualization = true,
				EnableColumnVirtualization = true,
			};
			// Recycling reuses row containers while scrolling, so per-row state must be set again
			// whenever a row is loaded, as the LoadingRow handler does.
			VirtualizingPanel.SetVirtualizationMode(_grid, VirtualizationMode.Recycling);
			_grid.RowStyle = CreateRowStyle();
			_grid.Sorting += OnSorting;
			_grid.SelectionChanged += OnGridSelectionChanged;
			_grid.MouseDoubleClick += OnGridDoubleClick;
			_grid.PreviewKeyDown += OnGridKeyDown;
			_rowMenu.Opened += OnRowMenuOpened;
			// Every row gets the same menu; OnRowMenuOpened tells the rows apart through the
			// menu's PlacementTarget.
			_grid.LoadingRow += (s, e) => e.Row.ContextMenu = _rowMenu;

			_toolBar = new WrapPanel { Margin = new Thickness(0, 0, 0, 4) };
			var panel = new DockPanel();
			DockPanel.SetDock(_toolBar, Dock.Top);
			panel.Children.Add(_toolBar);
			panel.Children.Add(_grid);
			Content = panel;
			// A DataContext that is not a TableVM detaches the current table and leaves the grid
			// and tool bar empty.
			DataContextChanged += (s, e) => Attach(e.NewValue as TableVM);
		}

		/// <summary>
		/// Rows whose RowVM has PassedFilter false are drawn gray; the trigger binds against each
		/// row's DataContext.
		/// </summary>
		private static Style CreateRowStyle()
		{
			var style = new Style(typeof(DataGridRow));
			var failed = new DataTrigger { Binding = new Binding(nameof(RowVM.PassedFilter)), Value = false };
			failed.Setters.Add(new Setter(Control.ForegroundProperty, Brushes.Gray));
			style.Triggers.Add(failed);
			return style;
		}

		#region Table
		/// <summary>
		/// Unhooks the previous table first, so its events no longer rebuild this view, then clears
		/// the grid and tool bar. A new table is initialized before its events are hooked and
		/// before the tool bar and columns are built from it. ItemsSource is set only once the
		/// columns exist.
		/// </summary>
		private void Attach(TableVM table)
		{
			if (_table != null)
			{
				_table.AllColumnsChanged -= OnColumnsChanged;
				_table.CurrentColumnsChanged -= OnColumnsChanged;
				_table.Collection.SelectionChanged -= OnTableSelectionChanged;
				_table.PropertyChanged -= OnTablePropertyChanged;
			}
			_table = table;
			_grid.ItemsSource = null;
			_grid.Columns.Clear();
			_toolBar.Children.Clear();
			if (_table == null)
			{
				return;
			}
			_table.Initialize();
			_table.AllColumnsChanged += OnColumnsChanged;
			_table.CurrentColumnsChanged += OnColumnsChanged;
			_table.Collection.SelectionChanged += OnTableSelectionChanged;
			_table.PropertyChanged += OnTablePropertyChanged;
			BuildToolBar();
			BuildColumns();
			_grid.ItemsSource = _table.Collection;
			// The grid starts with no selection, so the table's current selection is pushed into
			// it once.
			OnTableSelectionChanged(this, EventArgs.Empty);
		}

		/// <summary>
		/// Both column events rebuild every grid column, which also refreshes the header text,
		/// colour and menus.
		/// </summary>
		private void OnColumnsChanged(object sender, EventArgs e)
		{
			BuildColumns();
		}

		private void OnTablePropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			// A null RowToScrollTo is ignored.
			if (e.PropertyName == nameof(TableVM.RowToScrollTo) && _table.RowToScrollTo != null)
			{
				_grid.ScrollIntoView(_table.RowToScrollTo);
			}
		}
		#endregion

		#region Columns
		/// <summary>
		/// Columns are added in ColumnOrderIndex order. Hidden columns are kept but collapsed, so
		/// every ColumnVM has a grid column.
		/// </summary>
		private void BuildColumns()
		{
			_grid.Columns.Clear();
			foreach (var column in _table.AllColumns.OrderBy(c => c.ColumnOrderIndex).ToList())
			{
				var gridColumn = new DataGridTemplateColumn
				{
					Header = CreateHeader(column),
					CellTemplate = new DataTemplate { VisualTree = column.GetCellFactory(_table) },
					SortMemberPath = column.ColumnID.ID,
					SortDirection = column.SortDirection == ColumnSortDirection.Ascending ? ListSortDirection.Ascending
						: column.SortDirection == ColumnSortDirection.Descending ? (ListSortDirection?)ListSortDirection.Descending : null,
					Visibility = column.IsVisible ? Visibility.Visible : Visibility.Collapsed,
				};
				// These bindings replace the Visibility set above and keep it following IsVisible
				// afterwards.
				BindingOperations.SetBinding(gridColumn, DataGridColumn.VisibilityProperty,
					new Binding(nameof(ColumnVM.IsVisible)) { Source = column, Converter = new BooleanToVisibilityConverter() });
				// TwoWay, so a user's resize is written back to ColumnWidth through
				// WidthConverter.
				BindingOperations.SetBinding(gridColumn, DataGridColumn.WidthProperty,
					new Binding(nameof(ColumnVM.ColumnWidth)) { Source = column, Mode = BindingMode.TwoWay, Converter = WidthConverter.Instance });
				_grid.Columns.Add(gridColumn);
			}
		}

		private FrameworkElement CreateHeader(ColumnVM column)
		{
			// A " ▼" suffix marks a column with at least one valid filter; ColorIndex 1 gives a
			// dark blue header.
			var header = new TextBlock
			{
				Text = column.Filters.Any(f => f.IsValid) ? column.ColumnName + " \u25BC" : column.ColumnName,
				Foreground = column.ColorIndex == 1 ? Brushes.DarkBlue : Brushes.Black,
			};
			var menu = new ContextMenu();
			menu.Items.Add(CreateMenuItem("Copy Column", () => column.Copy(false)));
			menu.Items.Add(CreateMenuItem("Copy Column (Selected Rows)", () => column.Copy(true)));
			// Filter items appear only when the table shows filter options and the column is
			// filterable.
			if (_table.ShowFilterOptions && column.Filterable)
			{
				menu.Items.Add(new Separator());
				menu.Items.Add(CreateMenuItem("Add Filter...", () => AddFilter(column)));
				menu.Items.Add(CreateMenuItem("Clear Filters", () =>
				{
					// Clears the filters, filters and sorts the rows again, then raises the event
					// so the headers are rebuilt without the filter marker.
					column.Filters.Clear();
					_table.UpdateFilterAndSort(false);
					_table.RaiseCurrentColumnsChanged();
				}));
			}
			menu.Items.Add(new Separator());
			menu.Items.Add(CreateMenuItem("Hide Column", () => SetColumnVisible(column, false)));
			var show = new MenuItem { Header = "Show Column" };
			menu.Items.Add(show);
			// The Show Column submenu is filled on each opening from the columns hidden at that
			// moment.
			menu.Opened += (s, e) =>
			{
				show.Items.Clear();
				foreach (var hidden in _table.AllColumns.Where(c => !c.IsVisible).OrderBy(c => c.ColumnOrderIndex))
				{
					// WPF reads a single underscore in a header as an access-key marker; doubling
					// it shows the underscore as text, for example "Run_ID" is passed as
					// "Run__ID".
					show.Items.Add(CreateMenuItem(hidden.ColumnName.Replace("_", "__"), () => SetColumnVisible(hidden, true)));
				}
				// Disabled when no column is hidden.
				show.IsEnabled = show.Items.Count > 0;
			};
			header.ContextMenu = menu;
			return header;
		}

		/// <summary>Shows or hides a column; the table's state and "Save View As" keep it.</summary>
		private void SetColumnVisible(ColumnVM column, bool visible)
		{
			column.IsVisible = visible;
			_table.RaiseCurrentColumnsChanged();
		}

		private void OnSorting(object sender, DataGridSortingEventArgs e)
		{
			// Marking the event handled stops the DataGrid from sorting its view itself; the table
			// does the sorting.
			e.Handled = true;
			// SortMemberPath holds the ColumnID.ID set in BuildColumns. Without a match nothing is
			// sorted.
			var column = _table.AllColumns.FirstOrDefault(c => c.ColumnID.ID == e.Column.SortMemberPath);
			if (column == null)
			{
				return;
			}
			_table.SortBy(column);
			foreach (var gridColumn in _grid.Columns)
			{
				gridColumn.SortDirection = null;
			}
			// Only the clicked column shows an arrow, taken from the direction SortBy left on the
			// column. Any direction other than Ascending is shown as Descending.
			e.Column.SortDirection = column.SortDirection == ColumnSortDirection.Ascending ? ListSortDirection.Ascending : ListSortDirection.Descending;
		}

		private void AddFilter(ColumnVM column)
		{
			// Numeric columns get a number filter and its modes, all others a string filter.
			FilterVM filter = column.IsNumericColumn ? (FilterVM)new NumberFilterVM() : new StringFilterVM();
			var modes = new ComboBox
			{
				ItemsSource = column.IsNumericColumn ? NumberFilterVM.Modes : StringFilterVM.Modes,
				SelectedItem = filter.SelectedMode,
				Width = 90,
			};
			var value = new TextBox { Width = 160, Margin = new Thickness(6, 0, 0, 0) };
			var content = new StackPanel { Orientation = Orientation.Horizontal, Margin = new Thickness(10) };
			content.Children.Add(modes);
			content.Children.Add(value);
			// Cancelling leaves the column's filters unchanged.
			if (DialogService.Instance.ShowDialog("Filter " + column.ColumnName, content, DialogButton.OKCancel) != true)
			{
				return;
			}
			filter.SelectedMode = (string)modes.SelectedItem;
			filter.FilterString = value.Text;
			// An invalid filter is reported and dropped, never added.
			if (!filter.IsValid)
			{
				DialogService.Instance.ShowMessage("The filter is not valid.", "Filter");
				return;
			}
			column.Filters.Add(filter);
			_table.UpdateFilterAndSort(false);
			_table.RaiseCurrentColumnsChanged();
		}
		#endregion

		#region Rows and selection
		private void OnGridSelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			// SelectionChanged is a routed event, so a selector inside a cell also raises it here;
			// only the grid's own changes are copied.
			if (_syncingSelection || _table == null || e.OriginalSource != _grid)
			{
				return;
			}
			_syncingSelection = true;
			// The grid's whole selected set is handed to the table at once.
			_table.Collection.Select(_grid.SelectedItems.OfType<RowVM>().ToList());
			_syncingSelection = false;
		}

		private void OnTableSelectionChanged(object sender, EventArgs e)
		{
			if (_syncingSelection)
			{
				return;
			}
			_syncingSelection = true;
			// Clears the grid and adds the table's selected rows. The guard keeps each of these
			// steps from being sent back to the table.
			_grid.SelectedItems.Clear();
			foreach (var row in _table.Collection.SelectedRows)
			{
				_grid.SelectedItems.Add(row);
			}
			_syncingSelection = false;
		}

		private void OnGridDoubleClick(object sender, MouseButtonEventArgs e)
		{
			// Finds the row that contains the clicked element; double-clicks on headers or empty
			// space give no row and open nothing.
			var row = ItemsControl.ContainerFromElement(_grid, e.OriginalSource as DependencyObject) as DataGridRow;
			if (row != null && row.Item is RowVM)
			{
				_table.OpenRow((RowVM)row.Item, RowOpenAction.DoubleClick);
			}
		}

		private void OnGridKeyDown(object sender, KeyEventArgs e)
		{
			// PreviewKeyDown catches Enter before the DataGrid moves to the next row, and Handled
			// stops that move. SelectedItem is the first selected row.
			if (e.Key == Key.Enter && _grid.SelectedItem is RowVM)
			{
				e.Handled = true;
				_table.OpenRow((RowVM)_grid.SelectedItem, RowOpenAction.EnterKey);
			}
		}

		private void OnRowMenuOpened(object sender, RoutedEventArgs e)
		{
			var menu = _rowMenu;
			menu.Items.Clear();
			var row = menu.PlacementTarget as DataGridRow;
			var rowVM = row == null ? null : row.Item as RowVM;
			if (rowVM == null)
			{
				return;
			}
			// A right-click on a row that is not selected selects it through the table, so the
			// actions act on that row.
			if (!rowVM.IsSelected)
			{
				_table.Collection.Select(rowVM);
			}
			foreach (var action in _table.RowActions)
			{
				// A null entry in RowActions is a separator. It is skipped at the top of the menu
				// and directly after another separator, so none appears first or twice in a row.
				if (action == null)
				{
					if (menu.Items.Count > 0 && !(menu.Items[menu.Items.Count - 1] is Separator))
					{
						menu.Items.Add(new Separator());
					}
					continue;
				}
				var current = action;
				menu.Items.Add(CreateMenuItem(action.ActionString, () => _table.ExecuteTableRowAction(rowVM, current)));
			}
		}
		#endregion

		#region Tool bar
		private void BuildToolBar()
		{
			// Each group of controls is added only when the table turns it on.
			if (_table.ShowViewOptions)
			{
				var views = new ComboBox { ItemsSource = _table.Views, DisplayMemberPath = nameof(TableViewSetting.Name), MinWidth = 180, Height = 20, Margin = new Thickness(5, 4, 0, 0) };
				views.SelectedItem = _table.Views.FirstOrDefault(v => v.Name == _table.CurrentViewName);
				// The view is applied only when an item was added to the selection, not when the
				// selection is just cleared.
				views.SelectionChanged += (s, e) =>
				{
					var view = views.SelectedItem as TableViewSetting;
					if (view != null && e.AddedItems.Count > 0)
					{
						_table.ApplyView(view);
					}
				};
				_toolBar.Children.Add(views);
				var viewButton = new DropDownButton { Content = "Views", Height = 20, Margin = new Thickness(5, 4, 0, 0), ContextMenu = new ContextMenu() };
				viewButton.ContextMenu.Items.Add(CreateMenuItem("Save View As...", () =>
				{
					// Offers the current view name as the default. A blank name saves nothing, and
					// a saved view gets its trimmed name.
					string name = AskText("Save View", "View name:", _table.CurrentViewName);
					if (!string.IsNullOrWhiteSpace(name))
					{
						_table.SaveView(name.Trim());
						// Selecting the last view raises the combo's SelectionChanged, which
						// applies that view.
						views.SelectedItem = _table.Views.LastOrDefault();
					}
				}));
				viewButton.ContextMenu.Items.Add(CreateMenuItem("Delete View", () =>
				{
					var view = views.SelectedItem as TableViewSetting;
					// Only views with IsUserView can be deleted.
					if (view != null && view.IsUserView)
					{
						_table.DeleteView(view);
					}
				}));
				_toolBar.Children.Add(viewButton);
			}
			if (_table.ShowFilterOptions)
			{
				var filteredOnly = new CheckBox { Content = "Show Filtered Rows Only", IsChecked = _table.ShowFilteredOnly, Margin = new Thickness(8, 6, 0, 0) };
				// IsChecked is read after the click has toggled it.
				filteredOnly.Click += (s, e) => _table.SetShowFilteredOnly(filteredOnly.IsChecked == true);
				_toolBar.Children.Add(filteredOnly);
			}
			// Also needs a TableAccessor on the table.
			if (_table.ShowAddCommentButton && _table.TableAccessor != null)
			{
				var comment = new Button { Content = "Add Comment", Height = 20, Margin = new Thickness(5, 4, 0, 0) };
				comment.Click += (s, e) => AddComment();
				_toolBar.Children.Add(comment);
			}
			if (_table.ExportCommands.Count > 0)
			{
				var export = new DropDownButton { Content = "Export", Height = 20, Margin = new Thickness(5, 4, 0, 0), ContextMenu = new ContextMenu() };
				foreach (var command in _table.ExportCommands)
				{
					// Each item is bound to its command, so the item's enabled state follows that
					// command's CanExecute.
					export.ContextMenu.Items.Add(new MenuItem { Header = command.Name, Command = command });
				}
				_toolBar.Children.Add(export);
			}
			foreach (var createButton in _table.CustomButtons)
			{
				// Each factory is called on every build, so each attached table gets new button
				// elements.
				_toolBar.Children.Add(createButton());
			}
		}

		private void AddComment()
		{
			// A comment needs at least one selected row.
			if (_table.Collection.SelectionCount == 0)
			{
				DialogService.Instance.ShowMessage("Select the rows to comment first.", "Add Comment");
				return;
			}
			string text = AskText("Add Comment", "Comment for the selected row(s):", null);
			// A cancelled dialog gives null and adds nothing; OK with no text still adds an empty
			// comment.
			if (text != null)
			{
				_table.AddComment("Comment", text);
			}
		}

		/// <summary>
		/// Returns null when the dialog is cancelled, and the entered text, or an empty string when
		/// it is null, when it is confirmed. The dialog is disposed in both cases.
		/// </summary>
		private static string AskText(string title, string label, string text)
		{
			using (var dialog = new InputBoxDialogVM(title, label, null, StringComparison.Ordinal) { Text = text })
			{
				return dialog.ShowDialog() == true ? dialog.Text ?? string.Empty : null;
			}
		}

		private static MenuItem CreateMenuItem(string header, Action action)
		{
			// Wraps the action in a GenericCommand so that the menu item runs it when clicked.
			return new MenuItem { Header = header, Command = new GenericCommand(action) };
		}
		#endregion

		/// <summary>
		/// A column width in pixels as a DataGrid column width and back.
		/// </summary>
		private class WidthConverter : IValueConverter
		{
			/// <summary>
			/// The converter keeps no state, so a single instance serves every column.
			/// </summary>
			public static readonly WidthConverter Instance = new WidthConverter();

			public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
			{
				// Turns a width in pixels into an absolute column width, for example 120.0 becomes
				// 120 pixels.
				return new DataGridLength((double)value);
			}

			public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
			{
				var length = (DataGridLength)value;
				// Absolute widths give back their value. Star and Auto widths give back their
				// rendered size, so a star column drawn 85 pixels wide stores 85.
				return length.IsAbsolute ? length.Value : length.DisplayValue;
			}
		}
	}
}
