/*
 * Table view model showing the rows of the "tc_table" accessor that belong to the current gene
 * list. Setting CurrentGeneList moves the subscription to that list's Updated event, records its
 * name in settings, then saves and reloads; each Updated event repeats the save and reload. Only
 * non-contrast String and Enumeration columns are loaded, and column-change notifications are
 * filtered the same way. The buttons and row actions for adding and removing rows pass the table's
 * selected rows to GeneListHelper.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using TACLibrary;
using TACLibrary.Config;
using TACLibrary.GeneList;
using TACLibrary.Table;
using TACResources;
using TACResources.Table;
using TACResources.ViewModels;

namespace TACViewerLibrary.GeneList
{
	public class GeneListTableVM : TableVM
	{
		/// <summary>
		/// Used both as menu entry text and as the keys that ExecuteTableRowAction matches.
		/// </summary>
		public const string ADD_TO_GENE_LIST_ACTION = "Add selected row(s) to Gene List";
		public const string REMOVE_FROM_GENE_LIST_ACTION = "Remove selected row(s) from Gene List";

		private readonly TACResult _tacResult;
		private FrameworkElement _view;
		private GeneListVM _currentGeneList;

		/// <summary>
		/// The base receives an identifier built from the array type, so each array type gets its
		/// own string.
		/// </summary>
		public GeneListTableVM(TACResult tacResult, ViewerSetting settings)
			: base("gene_list_table." + tacResult.ArrayType, settings)
		{
			_tacResult = tacResult;
			ShowViewOptions = false;
			ShowAddCommentButton = true;
			ShowFilterOptions = false;
			TableAccessor = tacResult.TableManager.GetTableAccessor("tc_table");
			// The factory methods are added, not buttons; each call builds a new Button.
			CustomButtons.Add(GetAddToGeneListButton);
			CustomButtons.Add(GetRemoveFromGeneListButton);
		}

		protected FrameworkElement GetAddToGeneListButton()
		{
			return new Button() { Content = "Add Selected Row(s) to Gene List", Command = new GenericCommand(() => AddOrRemoveSelectionFromGeneList(false)), Margin = new Thickness(5, 4, 0, 0), Height = 20, VerticalAlignment = VerticalAlignment.Center };
		}

		protected FrameworkElement GetRemoveFromGeneListButton()
		{
			return new Button() { Content = "Remove Selected Row(s) from Gene List", Command = new GenericCommand(() => AddOrRemoveSelectionFromGeneList(true)), Margin = new Thickness(5, 4, 0, 0), Height = 20, VerticalAlignment = VerticalAlignment.Center };
		}

		/// <summary>
		/// Created on the first get and reused after that.
		/// </summary>
		public FrameworkElement View
		{
			get
			{
				if (_view == null)
				{
					GeneListTableView view = new GeneListTableView();
					view.DataContext = this;
					_view = view;
				}
				return _view;
			}
		}

		public string GeneListName
		{
			get
			{
				return _currentGeneList == null ? null : _currentGeneList.Name;
			}
		}

		/// <summary>
		/// The setter removes the handler from the old list, adds it to the new one, notifies,
		/// stores the name, then saves and reloads. Assigning the same value returns early. Setting
		/// null leaves the stored name as it is and reloads an empty table.
		/// </summary>
		public GeneListVM CurrentGeneList
		{
			get
			{
				return _currentGeneList;
			}
			set
			{
				if (_currentGeneList == value)
					return;

				if (_currentGeneList != null)
				{
					_currentGeneList.GeneList.Updated -= OnGeneListUpdated;
				}

				_currentGeneList = value;

				if (_currentGeneList != null)
				{
					_currentGeneList.GeneList.Updated += OnGeneListUpdated;
				}

				OnPropertyChanged("CurrentGeneList");
				OnPropertyChanged("GeneListName");

				if (_currentGeneList != null)
				{
					Settings.Set("LastModifed_GeneList", _currentGeneList.Name);
				}

				Save();
				Reload(true);
			}
		}

		/// <summary>
		/// Keeps the name binding and the rows in step when rows are added to or removed from the
		/// shown list.
		/// </summary>
		private void OnGeneListUpdated(TACResultGeneList gl)
		{
			OnPropertyChanged("GeneListName");
			Save();
			Reload(true);
		}

		/// <summary>
		/// One row per id, in the order GetIDs returns them; each row gets the ID-column text at
		/// that index and the index itself. With no list or no accessor the table is empty.
		/// </summary>
		protected override RowVM[] LoadRows()
		{
			if (_currentGeneList == null || TableAccessor == null)
				return new RowVM[0];

			int[] ids = _currentGeneList.GetIDs();

			var idColumn = TableAccessor.GetColumn<string>(new ColumnIdentifier(TableAccessor.IDColumnKey, null), false);
			RowVM[] rows = new RowVM[ids.Length];
			for (int i = 0; i < rows.Length; i++)
			{
				int id = ids[i];
				rows[i] = new RowVM(idColumn.GetValue(id, string.Empty), id);
			}
			return rows;
		}

		/// <summary>
		/// Keeps only changes to non-contrast String or Enumeration columns, matching LoadColumns.
		/// When nothing remains, the base is not called.
		/// </summary>
		protected override void OnTableAccessorColumnChanged(ITableAccessor tableAccessor, List<TableAccessorColumnChangeEventArgs> changes, bool isSubTable)
		{
			List<TableAccessorColumnChangeEventArgs> validChanges = new List<TableAccessorColumnChangeEventArgs>(changes.Count);

			foreach (var c in changes)
			{
				if (!c.ID.ContrastIndex.HasValue &&
					(c.ColumnType == TableColumnType.String || c.ColumnType == TableColumnType.Enumeration))
				{
					validChanges.Add(c);
				}
			}

			if (validChanges.Count > 0)
				base.OnTableAccessorColumnChanged(tableAccessor, validChanges, isSubTable);
		}

		protected override List<ColumnVM> LoadColumns()
		{
			List<ColumnVM> columns = new List<ColumnVM>();

			// First() throws if the accessor has no column with the ID key, so that column must
			// exist. The ID column always comes first.
			columns.Add(new IDColumnVM(this, TableAccessor, TableAccessor.Columns.First(c => c.ColumnID.ColumnKey == TableAccessor.IDColumnKey), CopyColumn, AllContrasts) { Filterable = false });

			foreach (var c in TableAccessor.Columns)
			{
				// Skips contrast columns, the ID column (already added) and "probeset_index_as".
				if (!c.ColumnID.ContrastIndex.HasValue && c.ColumnID.ColumnKey != TableAccessor.IDColumnKey && c.ColumnID.ColumnKey != "probeset_index_as")
				{
					if (c.ColumnType == TableColumnType.String || c.ColumnType == TableColumnType.Enumeration)
					{
						var column = GetColumn(c);
						column.Filterable = false;
						columns.Add(column);
					}
				}
			}

			return columns;
		}

		/// <summary>
		/// Null entries are yielded between groups. The base actions come last.
		/// </summary>
		protected override IEnumerable<TableRowAction> GetRowActions()
		{
			yield return new TableRowAction("Search NCBI Entrez Databases");
			yield return new TableRowAction("Search NCBI Gene Database");
			yield return new TableRowAction("Search Ensembl Databases");
			yield return new TableRowAction("View in UCSC Genome Browser");
			yield return new TableRowAction("Search NetAffx");
			yield return null;
			yield return new TableRowAction("Copy DNA Sequence (5' to 3')");
			yield return null;
			yield return new TableRowAction(ADD_TO_GENE_LIST_ACTION);
			yield return new TableRowAction(REMOVE_FROM_GENE_LIST_ACTION);
			yield return null;
			foreach (var a in base.GetRowActions())
				yield return a;
		}

		/// <summary>
		/// Add and remove act on the whole selection, not just the clicked row. Other actions go to
		/// ExternalLinkHelper first and reach the base only when it returns false.
		/// </summary>
		public override void ExecuteTableRowAction(RowVM row, TableRowAction action)
		{
			if (row == null || action == null)
				return;

			if (action.ActionString == ADD_TO_GENE_LIST_ACTION)
			{
				AddOrRemoveSelectionFromGeneList(false);
				return;
			}
			else if (action.ActionString == REMOVE_FROM_GENE_LIST_ACTION)
			{
				AddOrRemoveSelectionFromGeneList(true);
				return;
			}

			if (!ExternalLinkHelper.HandleTableRowAction(row, action.ActionString, TableAccessor, _tacResult.GenomeVersion))
			{
				base.ExecuteTableRowAction(row, action);
			}
		}

		private void AddOrRemoveSelectionFromGeneList(bool remove)
		{
			GeneListHelper.AddOrRemoveSelectionFromGeneList(remove, Collection.SelectedRows, _tacResult, Settings);
		}

		/// <summary>
		/// Builds one default view: every column is sorted ascending with no filter, and its order
		/// is its position in AllColumns. A column is visible if it is the ID column, is an
		/// Enumeration, or is a non-contrast column with one of the listed keys. For example, a
		/// String column "Start" is visible, while other String columns are hidden.
		/// </summary>
		protected override List<TableViewSetting> GetDefaultViewSettings()
		{
			TableViewSetting defaultSetting = new TableViewSetting("Default View");
			for (int i = 0; i < AllColumns.Count; i++)
			{
				ColumnVM column = AllColumns[i];
				ColumnSetting setting = new ColumnSetting();
				setting.ColumnKey = column.ColumnID.ColumnKey;
				setting.FilterMode = ColumnFilterMode.NoFilter;
				setting.SortDirection = ColumnSortDirection.Ascending;
				setting.IsVisible = column.IsIDColumn || column.ColumnType == TableColumnType.Enumeration;
				setting.ContrastIndex = column.ColumnID.ContrastIndex;
				if (!column.ColumnID.ContrastIndex.HasValue)
				{
					string key = column.ColumnID.ColumnKey;
					if (key == "GeneSymbol" || key == "Description" || key == "Group"
						|| key == "Chromosome" || key == "Start" || key == "Stop")
					{

						setting.IsVisible = true;
					}
				}
				setting.ColumnOrderIndex = i;
				setting.ColumnWidth = column.DefaultWidth;

				defaultSetting.Columns.Add(setting);
			}

			return new List<TableViewSetting>() { defaultSetting };
		}

		/// <summary>
		/// Removing the handler keeps later Updated events from saving and reloading a disposed
		/// table.
		/// </summary>
		protected override void OnDispose()
		{
			if (_currentGeneList != null)
			{
				_currentGeneList.GeneList.Updated -= OnGeneListUpdated;
			}

			base.OnDispose();
		}
	}
}
