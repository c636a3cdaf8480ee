using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using TACLibrary;
using TACLibrary.Config;
using TACLibrary.Table;
using TACResources.ViewModels;

namespace TACResources.Table
{
	/// <summary>
	/// A table over a table accessor (and, for tc_table, its pj_table sub-table): its columns and rows,
	/// filtered and sorted by the columns, its named views kept in the settings, and the selected rows.
	/// Subclasses choose columns, rows and built-in views; <see cref="Initialize"/> loads the table.
	/// </summary>
	public class TableVM : DisposableVM
	{
		#region Members
		private const string LAST_SORT_ORDER_KEY = "TableLastSortOrder";
		private const string DEFAULT_VIEW_NAME = "All Columns View";

		/// <summary>All rows of the table, unfiltered and unsorted.</summary>
		protected RowVM[] _fullCollection = new RowVM[0];

		private readonly ViewerSetting _settings;
		private readonly List<ColumnVM> _externalColumns = new List<ColumnVM>();
		private Dictionary<int, RowVM> _rowsByIndex;
		private RowVM[] _rowsByIndexSource;
		private ITableAccessor _tableAccessor;
		private ITableAccessor _subTableAccessor;
		private ContrastVM _currentContrast;
		private RowVM _rowToScrollTo;
		private TableViewSetting _currentView;
		private bool _initialized;
		#endregion

		public TableVM(string tableType, ViewerSetting settings, ContrastVM contrast = null, List<ContrastVM> allContrasts = null)
		{
			TableType = tableType;
			_settings = settings;
			_currentContrast = contrast;
			AllContrasts = allContrasts;
			AllColumns = new List<ColumnVM>();
			Collection = new RowCollection();
			CopyColumn = OnCopyColumn;
			CustomButtons = new List<Func<FrameworkElement>>();
			ExportCommands = new ObservableCollection<NamedGenericCommand>
			{
				new NamedGenericCommand("Export Table...", () => ExportTable(false, false)),
				new NamedGenericCommand("Export All Rows and Columns...", () => ExportTable(true, true)),
			};
			Views = new ObservableCollection<TableViewSetting>();
			ShowFilterOptions = true;
			ShowViewOptions = true;
		}

		#region Events
		public event EventHandler<DatabindableEventArgs> CurrentColumnsChanged;
		public event EventHandler AllColumnsChanged;
		public event EventHandler CurrentContrastChanged;
		public event Action<RowVM, RowOpenAction> RowOpened;
		public event EventHandler<TableViewSetting> TableViewApplied;
		#endregion

		#region Properties
		/// <summary>Names the table's saved views; tables of one type share them.</summary>
		public string TableType { get; protected set; }

		public virtual ViewerSetting Settings
		{
			get { return _settings; }
		}

		public ITableAccessor TableAccessor
		{
			get { return _tableAccessor; }
			protected set { SetAccessor(ref _tableAccessor, value); }
		}

		/// <summary>The sub-table (pj_table) whose rows are the sub-rows of this table's rows.</summary>
		public ITableAccessor SubTableAccessor
		{
			get { return _subTableAccessor; }
			protected set { SetAccessor(ref _subTableAccessor, value); }
		}

		public ContrastVM CurrentContrast
		{
			get { return _currentContrast; }
			set
			{
				if (_currentContrast == value)
				{
					return;
				}
				Save();
				_currentContrast = value;
				OnCurrentContrastChanged();
			}
		}

		public int? CurrentContrastIndex
		{
			get { return _currentContrast == null ? (int?)null : _currentContrast.ContrastIndex; }
		}

		public List<ContrastVM> AllContrasts { get; private set; }

		public List<ColumnVM> AllColumns { get; private set; }

		/// <summary>The visible columns in their order.</summary>
		public IEnumerable<ColumnVM> CurrentColumns
		{
			get { return AllColumns.Where(c => c.IsVisible).OrderBy(c => c.ColumnOrderIndex).ToList(); }
		}

		/// <summary>Columns added from outside the table (kept over reloads).</summary>
		public IEnumerable<ColumnVM> ExternalColumns
		{
			get { return _externalColumns; }
		}

		/// <summary>The rows shown, in display order, with the selection.</summary>
		public RowCollection Collection { get; private set; }

		public RowVM[] FullCollection
		{
			get { return _fullCollection; }
		}

		public IEnumerable<RowVM> PassedCollection
		{
			get { return _fullCollection.Where(r => r.PassedFilter); }
		}

		public IEnumerable<RowVM> FailedCollection
		{
			get { return _fullCollection.Where(r => !r.PassedFilter); }
		}

		public bool ShowFilteredOnly
		{
			get { return Collection.ShowFilteredOnly; }
		}

		/// <summary>Copies a column's values to the clipboard, of the selected rows only when the flag is set.</summary>
		public Action<ColumnVM, bool> CopyColumn { get; private set; }

		/// <summary>Makers of the extra buttons of the table's tool bar.</summary>
		public ICollection<Func<FrameworkElement>> CustomButtons { get; private set; }

		public ICollection<NamedGenericCommand> ExportCommands { get; private set; }

		public bool ShowAddCommentButton { get; set; }

		public bool ShowFilterOptions { get; set; }

		public bool ShowViewOptions { get; set; }

		/// <summary>The row the view scrolls to.</summary>
		public RowVM RowToScrollTo
		{
			get { return _rowToScrollTo; }
			set
			{
				_rowToScrollTo = value;
				OnPropertyChanged(nameof(RowToScrollTo));
			}
		}

		/// <summary>The built-in views followed by the views the user saved.</summary>
		internal ObservableCollection<TableViewSetting> Views { get; private set; }

		/// <summary>The name of the view last applied or saved.</summary>
		internal string CurrentViewName
		{
			get { return _currentView == null ? null : _currentView.Name; }
		}

		private string CurrentStateKey
		{
			get { return "TableViewState." + TableType; }
		}

		private string UserViewsKey
		{
			get { return "TableViews." + TableType; }
		}
		#endregion

		#region Loading
		/// <summary>Loads columns, views and rows; called once after construction.</summary>
		public virtual void Initialize()
		{
			if (_initialized)
			{
				return;
			}
			_initialized = true;
			LoadColumnsAndView();
			LoadAllRows();
		}

		/// <summary>Loads the rows again (and, unless <paramref name="rowsOnly"/>, the columns with the saved view), keeping the selection.</summary>
		public void Reload(bool rowsOnly = false)
		{
			if (!_initialized || Disposed)
			{
				return;
			}
			var selected = new HashSet<int>(Collection.SelectedRows.Select(r => r.RowIndex));
			if (!rowsOnly)
			{
				LoadColumnsAndView();
			}
			LoadAllRows();
			var shown = new HashSet<RowVM>(Collection);
			Collection.Select(selected.Select(FindRow).Where(shown.Contains).ToList());
		}

		/// <summary>
		/// The columns of the accessor (the ID column first) and, as sub-row columns, of the sub-table. With a current
		/// contrast, per-contrast columns of other contrasts are left out (subclasses add those they show).
		/// </summary>
		protected virtual List<ColumnVM> LoadColumns()
		{
			var columns = new List<ColumnVM>();
			if (TableAccessor == null)
			{
				return columns;
			}
			foreach (var info in TableAccessor.Columns.Where(IsOfCurrentContrast).OrderBy(c => c.ColumnID.ColumnKey == TableAccessor.IDColumnKey ? 0 : 1))
			{
				columns.Add(GetColumn(info));
			}
			if (SubTableAccessor != null)
			{
				foreach (var info in SubTableAccessor.Columns.Where(c => c.ColumnID.ColumnKey != SubTableAccessor.IDColumnKey && IsOfCurrentContrast(c)))
				{
					columns.Add(GetSubRowColumn(info));
				}
			}
			return columns;
		}

		private bool IsOfCurrentContrast(ColumnInfo info)
		{
			return !info.ColumnID.ContrastIndex.HasValue || _currentContrast == null || info.ColumnID.ContrastIndex.Value == _currentContrast.ContrastIndex;
		}

		/// <summary>One row per accessor row; with a sub-table, parent rows holding their sub-rows.</summary>
		protected virtual RowVM[] LoadRows()
		{
			if (TableAccessor == null)
			{
				return new RowVM[0];
			}
			var ids = TableAccessor.GetColumn<string>(new ColumnIdentifier(TableAccessor.IDColumnKey));
			var rows = new RowVM[TableAccessor.RowCount];
			for (int i = 0; i < rows.Length; i++)
			{
				string id = ids.GetValue(i, string.Empty);
				rows[i] = SubTableAccessor == null
					? new RowVM(id, i)
					: new ParentRowVM(id, i, SubTableAccessor.GetSubRowIndices(i).Select(s => (IRow)new SubRow(s)).ToArray());
			}
			return rows;
		}

		/// <summary>A column of the accessor, read for the reversed comparison when its contrast is inverse.</summary>
		protected ColumnVM GetColumn(ColumnInfo info)
		{
			return new ColumnVM(TableAccessor, info, info.ColumnName, CopyColumn, AllContrasts, IsInverse(info));
		}

		private ColumnVM GetSubRowColumn(ColumnInfo info)
		{
			return new SubRowColumnVM(SubTableAccessor, info, info.ColumnName, CopyColumn, AllContrasts, IsInverse(info)) { ColorIndex = 1 };
		}

		private bool IsInverse(ColumnInfo info)
		{
			var contrast = AllContrasts == null || !info.ColumnID.ContrastIndex.HasValue ? null
				: AllContrasts.FirstOrDefault(c => c.ContrastIndex == info.ColumnID.ContrastIndex.Value);
			return contrast != null && contrast.Inverse;
		}

		private void LoadColumnsAndView()
		{
			var columns = LoadColumns() ?? new List<ColumnVM>();
			columns.AddRange(_externalColumns.Where(c => !columns.Contains(c)));
			AllColumns = columns;
			ResetViews();
			ApplyView(LoadSavedState() ?? Views.FirstOrDefault(v => v.IsStartView) ?? Views.FirstOrDefault(), false);
			AllColumnsChanged?.Invoke(this, EventArgs.Empty);
			RaiseCurrentColumnsChanged();
		}

		private void LoadAllRows()
		{
			_fullCollection = LoadRows() ?? new RowVM[0];
			UpdateFilterAndSort(false);
		}

		private void SetAccessor(ref ITableAccessor field, ITableAccessor value)
		{
			if (field != null)
			{
				field.ColumnsChanged -= OnAccessorColumnsChanged;
			}
			field = value;
			if (field != null)
			{
				field.ColumnsChanged += OnAccessorColumnsChanged;
			}
		}

		private void OnAccessorColumnsChanged(ITableAccessor accessor, List<TableAccessorColumnChangeEventArgs> changes)
		{
			if (_initialized && !Disposed)
			{
				OnTableAccessorColumnChanged(accessor, changes, accessor == SubTableAccessor && accessor != TableAccessor);
			}
		}

		/// <summary>Adds the columns the accessor gained, refreshes changed ones, and reloads after rows were inserted or deleted.</summary>
		protected virtual void OnTableAccessorColumnChanged(ITableAccessor tableAccessor, List<TableAccessorColumnChangeEventArgs> changes, bool isSubTable)
		{
			if (changes.Any(c => c.EventType == TableAccessorColumnEvent.InsertDelete))
			{
				Save();
				Reload();
				return;
			}
			bool added = false;
			foreach (var change in changes)
			{
				var column = AllColumns.FirstOrDefault(c => c.ColumnID == change.ID && c.IsSubRowColumn == isSubTable);
				if (column != null)
				{
					column.RefreshFlag++;
				}
				else if (change.EventType != TableAccessorColumnEvent.ValueChanged)
				{
					var info = tableAccessor.GetColumnInfo(change.ID, false);
					if (info != null)
					{
						column = isSubTable ? GetSubRowColumn(info) : GetColumn(info);
						column.ColumnOrderIndex = AllColumns.Count == 0 ? 0 : AllColumns.Max(c => c.ColumnOrderIndex) + 1;
						AllColumns.Add(column);
						added = true;
					}
				}
			}
			if (added)
			{
				AllColumnsChanged?.Invoke(this, EventArgs.Empty);
				RaiseCurrentColumnsChanged();
			}
			UpdateFilterAndSort(false);
		}

		public void AddExternalColumn(ColumnVM column)
		{
			_externalColumns.Add(column);
			column.ColumnOrderIndex = AllColumns.Count == 0 ? 0 : AllColumns.Max(c => c.ColumnOrderIndex) + 1;
			AllColumns.Add(column);
			AllColumnsChanged?.Invoke(this, EventArgs.Empty);
			RaiseCurrentColumnsChanged();
		}

		public void RemoveExternalColumn(ColumnIdentifier id)
		{
			_externalColumns.RemoveAll(c => c.ColumnID == id);
			if (AllColumns.RemoveAll(c => c.ColumnID == id) > 0)
			{
				AllColumnsChanged?.Invoke(this, EventArgs.Empty);
				RaiseCurrentColumnsChanged();
				UpdateFilterAndSort(false);
			}
		}

		public void RaiseCurrentColumnsChanged()
		{
			CurrentColumnsChanged?.Invoke(this, DatabindableEventArgs.Empty);
			OnPropertyChanged(nameof(CurrentColumns));
		}
		#endregion

		#region Contrast
		/// <summary>Loads the table again for the new contrast, then raises <see cref="CurrentContrastChanged"/>.</summary>
		protected virtual void OnCurrentContrastChanged()
		{
			Reload();
			RaiseContrastChangedEvent();
		}

		public void RaiseContrastChangedEvent()
		{
			OnPropertyChanged(nameof(CurrentContrast), nameof(CurrentContrastIndex));
			CurrentContrastChanged?.Invoke(this, EventArgs.Empty);
		}
		#endregion

		#region Filter and sort
		/// <summary>Filters the rows by the column filters, sorts them and shows them.</summary>
		public void UpdateFilterAndSort(bool sortingOnly)
		{
			if (!sortingOnly)
			{
				var filtered = AllColumns.Where(c => c.Filters.Any(f => f.IsValid)).ToList();
				RowFilter.Apply(_fullCollection,
					filtered.Where(c => !c.IsSubRowColumn).Select(c => new ColumnFilter(c.GetComparableRetriever(), c.Filters)).ToList(),
					filtered.Where(c => c.IsSubRowColumn).Select(c => new ColumnFilter(c.GetComparableRetriever(), c.Filters)).ToList());
			}
			var sorted = SortRows(_fullCollection);
			Collection.SetRows(Collection.ShowFilteredOnly ? sorted.Where(r => r.PassedFilter) : sorted, sortingOnly);
		}

		public void ReapplySort()
		{
			UpdateFilterAndSort(true);
		}

		private RowVM[] SortRows(RowVM[] rows)
		{
			var column = AllColumns.FirstOrDefault(c => c.Sorted);
			if (column != null)
			{
				return RowFilter.Sort(rows, column.GetComparableRetriever(), column.SortDirection == ColumnSortDirection.Descending);
			}
			var order = Utils.DeserializeInts(Settings.Get<string>(LAST_SORT_ORDER_KEY, null));
			return order == null ? rows.ToArray() : RowFilter.SortByRowIndices(rows, order);
		}

		/// <summary>Sorts the table by a column: the other way when it sorts already, else in its preferred direction.</summary>
		internal void SortBy(ColumnVM column)
		{
			var direction = column.SortDirection == ColumnSortDirection.Ascending ? ColumnSortDirection.Descending
				: column.SortDirection == ColumnSortDirection.Descending || column.SortDirection == ColumnSortDirection.Asc ? ColumnSortDirection.Ascending
				: column.SortDirection == ColumnSortDirection.Desc ? ColumnSortDirection.Descending
				: column.IsNumericColumn ? ColumnSortDirection.Descending : ColumnSortDirection.Ascending;
			foreach (var other in AllColumns.Where(c => c.Sorted))
			{
				other.SortDirection = other.SortDirection == ColumnSortDirection.Ascending ? ColumnSortDirection.Asc : ColumnSortDirection.Desc;
			}
			column.SortDirection = direction;
			ReapplySort();
		}

		/// <summary>Shows only the rows whose ID is one of <paramref name="ids"/>, by a list filter on the ID column.</summary>
		protected void OnFilterByIDs(HashSet<string> ids)
		{
			var idColumn = AllColumns.FirstOrDefault(c => c.IsIDColumn);
			if (idColumn == null)
			{
				return;
			}
			idColumn.Filters.Clear();
			idColumn.Filters.Add(new StringFilterVM(string.Join(";", ids), "In List"));
			UpdateFilterAndSort(false);
		}

		internal void SetShowFilteredOnly(bool value)
		{
			Collection.ShowFilteredOnly = value;
			UpdateFilterAndSort(false);
			OnPropertyChanged(nameof(ShowFilteredOnly));
		}
		#endregion

		#region Views
		/// <summary>The built-in views; by default one showing every column.</summary>
		protected virtual List<TableViewSetting> GetDefaultViewSettings()
		{
			return new List<TableViewSetting> { CreateAllColumnsView() };
		}

		/// <summary>A built-in view that shows every column unfiltered, in the present order.</summary>
		protected TableViewSetting CreateAllColumnsView(string name = DEFAULT_VIEW_NAME)
		{
			var view = new TableViewSetting(name, true);
			for (int i = 0; i < AllColumns.Count; i++)
			{
				var column = AllColumns[i];
				view.Columns.Add(new ColumnSetting
				{
					ColumnKey = column.ColumnID.ColumnKey,
					ContrastIndex = column.ColumnID.ContrastIndex,
					IsVisible = true,
					ColumnOrderIndex = i,
					ColumnWidth = column.DefaultWidth,
					FilterMode = ColumnFilterMode.Filter,
					SortDirection = ColumnSortDirection.None,
				});
			}
			return view;
		}

		private void ResetViews()
		{
			Views.Clear();
			foreach (var view in GetDefaultViewSettings() ?? new List<TableViewSetting>())
			{
				Views.Add(view);
			}
			foreach (var view in TableViewSetting.Deserialize(Settings.Get<string>(UserViewsKey, null)))
			{
				Views.Add(view);
			}
		}

		private TableViewSetting LoadSavedState()
		{
			return TableViewSetting.Deserialize(Settings.Get<string>(CurrentStateKey, null)).FirstOrDefault();
		}

		/// <summary>
		/// Sets every column from the view; a column the view does not name is hidden and put last. The view sorts
		/// by one column: of its visible sorted columns, a filtered and numeric one first, else the first in order.
		/// </summary>
		internal void ApplyView(TableViewSetting view, bool update = true)
		{
			if (view == null)
			{
				return;
			}
			int last = view.Columns.Count;
			foreach (var column in AllColumns)
			{
				var setting = view.Columns.Where(s => s.Matches(column.ColumnID.ColumnKey, column.ColumnID.ContrastIndex, CurrentContrastIndex))
					.OrderByDescending(s => s.ContrastIndex == -1).FirstOrDefault();
				column.Filters.Clear();
				if (setting == null)
				{
					column.IsVisible = false;
					column.ColumnOrderIndex = last++;
					column.SortDirection = ColumnSortDirection.None;
					column.FilterMode = ColumnFilterMode.None;
					continue;
				}
				column.IsVisible = setting.IsVisible;
				column.ColumnOrderIndex = setting.ColumnOrderIndex;
				column.ColumnWidth = setting.ColumnWidth > 0 ? setting.ColumnWidth : column.DefaultWidth;
				column.SortDirection = setting.SortDirection;
				column.FilterMode = setting.FilterMode;
				for (int i = 0; i < setting.Filters.Count; i++)
				{
					string mode = i < setting.FilterSelectedModes.Count ? setting.FilterSelectedModes[i] : null;
					column.Filters.Add(column.IsNumericColumn ? (FilterVM)new NumberFilterVM(setting.Filters[i], mode) : new StringFilterVM(setting.Filters[i], mode));
				}
			}
			var sortColumn = AllColumns.Where(c => c.Sorted && c.IsVisible)
				.OrderByDescending(c => c.Filters.Any(f => f.IsValid) && c.IsNumericColumn).ThenBy(c => c.ColumnOrderIndex).FirstOrDefault();
			foreach (var other in AllColumns.Where(c => c.Sorted && c != sortColumn))
			{
				other.SortDirection = other.SortDirection == ColumnSortDirection.Ascending ? ColumnSortDirection.Asc : ColumnSortDirection.Desc;
			}
			_currentView = view;
			OnPropertyChanged(nameof(CurrentViewName));
			if (update)
			{
				RaiseCurrentColumnsChanged();
				UpdateFilterAndSort(false);
			}
			TableViewApplied?.Invoke(this, view);
		}

		/// <summary>Saves the present state of the columns as a user view (replacing a user view of that name).</summary>
		internal void SaveView(string name)
		{
			var view = TableViewSetting.CreateSettingFromColumns(name, CurrentContrastIndex, AllColumns, false, true);
			var existing = Views.FirstOrDefault(v => v.IsUserView && v.Name == name);
			if (existing != null)
			{
				Views.Remove(existing);
			}
			Views.Add(view);
			_currentView = view;
			OnPropertyChanged(nameof(CurrentViewName));
			Save();
		}

		internal void DeleteView(TableViewSetting view)
		{
			if (view.IsUserView && Views.Remove(view))
			{
				Save();
			}
		}

		/// <summary>Keeps the state of the columns, the user views and the row order in the settings.</summary>
		public void Save()
		{
			if (!_initialized || Disposed)
			{
				return;
			}
			var state = TableViewSetting.CreateSettingFromColumns(CurrentViewName, CurrentContrastIndex, AllColumns, false, _currentView != null && _currentView.IsUserView);
			Settings.Set(CurrentStateKey, TableViewSetting.Serialize(new[] { state }));
			Settings.Set(UserViewsKey, TableViewSetting.Serialize(Views.Where(v => v.IsUserView)));
			if (Settings.Get<string>(LAST_SORT_ORDER_KEY, null) != null && AllColumns.Any(c => c.Sorted))
			{
				Settings.Set(LAST_SORT_ORDER_KEY, Utils.SerializeInts(SortRows(_fullCollection).Select(r => r.RowIndex)));
			}
		}
		#endregion

		#region Rows
		/// <summary>The row of the table with this accessor row index; null when there is none.</summary>
		public RowVM FindRow(int rowIndex)
		{
			if (_rowsByIndex == null || _rowsByIndexSource != _fullCollection)
			{
				_rowsByIndexSource = _fullCollection;
				_rowsByIndex = new Dictionary<int, RowVM>();
				foreach (var row in _fullCollection)
				{
					_rowsByIndex[row.RowIndex] = row;
				}
			}
			RowVM found;
			return _rowsByIndex.TryGetValue(rowIndex, out found) ? found : null;
		}

		/// <summary>Name and text of the visible columns for a row (for tool tips).</summary>
		public List<Tuple<string, string>> GetRowInfo(RowVM row)
		{
			var info = new List<Tuple<string, string>>();
			if (row == null)
			{
				return info;
			}
			foreach (var column in CurrentColumns)
			{
				info.Add(Tuple.Create(column.ColumnName, ResourceUtils.GetValue(column.GetStringValueRetriever(), row, string.Empty)));
			}
			return info;
		}

		/// <summary>Selects a row as a click does: alone, or with <paramref name="toggle"/> adding or removing it. No caller extends a range (<paramref name="extend"/> is always false).</summary>
		public void SelectRowWithModifiers(RowVM row, bool extend = false, bool toggle = false)
		{
			if (row == null)
			{
				return;
			}
			if (toggle)
			{
				var selected = Collection.SelectedRows;
				if (!selected.Remove(row))
				{
					selected.Add(row);
				}
				Collection.Select(selected);
			}
			else
			{
				Collection.Select(row);
			}
		}

		public void ScrollToSelection()
		{
			var selected = Collection.FirstOrDefault(r => r.IsSelected);
			if (selected != null)
			{
				RowToScrollTo = selected;
			}
		}

		internal void OpenRow(RowVM row, RowOpenAction action)
		{
			RowOpened?.Invoke(row, action);
		}
		#endregion

		#region Row actions, comments, copy and export
		/// <summary>The entries of the row menu; a null entry is a separator.</summary>
		protected virtual IEnumerable<TableRowAction> GetRowActions()
		{
			yield return new TableRowAction(COPY_ROWS_ACTION);
		}

		internal IEnumerable<TableRowAction> RowActions
		{
			get { return GetRowActions(); }
		}

		private const string COPY_ROWS_ACTION = "Copy Selected Row(s)";

		public virtual void ExecuteTableRowAction(RowVM row, TableRowAction action)
		{
			if (action != null && action.ActionString == COPY_ROWS_ACTION)
			{
				var columns = CurrentColumns.ToList();
				var lines = new List<string> { string.Join("\t", columns.Select(c => c.ColumnName)) };
				lines.AddRange(GetLines(Collection.Where(r => r.IsSelected), columns, false));
				Clipboard.SetText(string.Join(Environment.NewLine, lines));
			}
		}

		/// <summary>The accessor key of a comment column named <paramref name="colName"/>.</summary>
		protected virtual string GetCommentColumnID(string colName)
		{
			return "Comment_" + colName;
		}

		/// <summary>Writes a comment into the column for every selected row; blank text removes it.</summary>
		public virtual void SetComments(ColumnVM col, string text)
		{
			var column = TableAccessor.GetColumn<string>(col.ColumnID, false);
			foreach (var row in Collection.SelectedRows)
			{
				if (string.IsNullOrWhiteSpace(text))
				{
					column.RemoveValue(row.RowIndex);
				}
				else
				{
					column.SetValue(row.RowIndex, text);
				}
			}
			column.Save();
			TableAccessor.RaiseColumnsChangedEvent(new List<TableAccessorColumnChangeEventArgs>
			{
				new TableAccessorColumnChangeEventArgs(col.ColumnID, TableAccessorColumnEvent.ValueChanged, TableColumnType.String)
			});
		}

		/// <summary>Adds (or finds) the comment column named <paramref name="name"/> and comments the selected rows.</summary>
		internal void AddComment(string name, string text)
		{
			var id = new ColumnIdentifier(GetCommentColumnID(name));
			if (!TableAccessor.HasColumn(id))
			{
				TableAccessor.AddColumn<string>(new ColumnInfo(id, name, TableColumnType.String, TableValueType.Text, true, Guid.NewGuid().ToString()));
				TableAccessor.RaiseColumnsChangedEvent(new List<TableAccessorColumnChangeEventArgs>
				{
					new TableAccessorColumnChangeEventArgs(id, TableAccessorColumnEvent.Added, TableColumnType.String)
				});
			}
			var column = AllColumns.FirstOrDefault(c => c.ColumnID == id);
			if (column != null)
			{
				column.IsVisible = true;
				SetComments(column, text);
			}
		}

		private void OnCopyColumn(ColumnVM column, bool selectedOnly)
		{
			var rows = selectedOnly ? Collection.Where(r => r.IsSelected) : Collection;
			var lines = new List<string> { column.ColumnName };
			lines.AddRange(GetLines(rows, new[] { column }, false));
			Clipboard.SetText(string.Join(Environment.NewLine, lines));
		}

		private static IEnumerable<string> GetLines(IEnumerable<RowVM> rows, IEnumerable<ColumnVM> columns, bool includeAllPrecision)
		{
			var retrievers = columns.Select(c => c.GetStringValueRetriever(includeAllPrecision)).ToList();
			foreach (var row in rows)
			{
				yield return string.Join("\t", retrievers.Select(r => ResourceUtils.GetValue(r, row, string.Empty)));
			}
		}

		/// <summary>Writes the shown (or all) rows and the visible (or all) columns to a tab-separated file the user chooses.</summary>
		protected virtual void ExportTable(bool allRows, bool allColumns)
		{
			string path;
			if (!DialogService.Instance.ShowSaveFileDialog("Export Table", "Text Files (*.txt)|*.txt", out path))
			{
				return;
			}
			try
			{
				var columns = allColumns ? AllColumns.OrderBy(c => c.ColumnOrderIndex).ToList() : CurrentColumns.ToList();
				var rows = allRows ? SortRows(_fullCollection) : Collection.ToArray();
				var lines = new List<string> { string.Join("\t", columns.Select(c => c.ColumnName)) };
				lines.AddRange(GetLines(rows, columns, true));
				File.WriteAllLines(path, lines);
			}
			catch (Exception ex)
			{
				DialogService.Instance.ShowException(ex, "Export Table Error", "The table could not be exported: " + ex.Message);
			}
		}
		#endregion

		/// <summary>The background of a column's cells; null for none.</summary>
		public virtual CellBackgroundConverter GetCellBackgroundConverter(ColumnVM column)
		{
			return null;
		}

		protected override void OnDispose()
		{
			if (_tableAccessor != null)
			{
				_tableAccessor.ColumnsChanged -= OnAccessorColumnsChanged;
			}
			if (_subTableAccessor != null)
			{
				_subTableAccessor.ColumnsChanged -= OnAccessorColumnsChanged;
			}
			base.OnDispose();
		}
	}
}
