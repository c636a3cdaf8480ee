using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;

namespace TACResources.Table
{
	/// <summary>
	/// The rows a table shows, in display order, and the rows selected among them.
	/// </summary>
	public class RowCollection : List<RowVM>, INotifyCollectionChanged
	{
		private readonly HashSet<RowVM> _selected = new HashSet<RowVM>();
		private readonly List<RowVM> _selectionOrder = new List<RowVM>();
		private bool _sortingOnly;

		public event NotifyCollectionChangedEventHandler CollectionChanged;

		public event EventHandler SelectionChanged;

		/// <summary>Whether the table shows only the rows that pass its filters (otherwise failed rows are shown too).</summary>
		public bool ShowFilteredOnly { get; set; } = true;

		/// <summary>The selected rows, in the order they were selected.</summary>
		public List<RowVM> SelectedRows
		{
			get { return _selectionOrder.ToList(); }
		}

		public int SelectionCount
		{
			get { return _selectionOrder.Count; }
		}

		/// <summary>True when the last change of the collection that raised the event only reordered its rows.</summary>
		public static bool IsSortingOnly(object sender)
		{
			var collection = sender as RowCollection;
			return collection != null && collection._sortingOnly;
		}

		/// <summary>Selects only this row (none for null).</summary>
		public void Select(RowVM row)
		{
			Select(row == null ? new RowVM[0] : new[] { row });
		}

		/// <summary>Selects exactly these rows.</summary>
		public void Select(IEnumerable<RowVM> rows)
		{
			var newRows = rows.Where(r => r != null).Distinct().ToList();
			if (newRows.Count == _selectionOrder.Count && newRows.All(_selected.Contains))
			{
				return;
			}
			foreach (var row in _selectionOrder)
			{
				row.IsSelected = false;
			}
			_selected.Clear();
			_selectionOrder.Clear();
			foreach (var row in newRows)
			{
				row.IsSelected = true;
				_selected.Add(row);
				_selectionOrder.Add(row);
			}
			SelectionChanged?.Invoke(this, EventArgs.Empty);
		}

		public void ClearSelection()
		{
			Select(new RowVM[0]);
		}

		/// <summary>
		/// Tells listeners that the rows changed. With <paramref name="sortingOnly"/> they were only reordered;
		/// with <paramref name="selectionChanged"/> the selection is announced again; with
		/// <paramref name="resetSubRows"/> parent rows show all their sub-rows.
		/// </summary>
		public void Refresh(bool sortingOnly, bool selectionChanged, bool resetSubRows)
		{
			if (resetSubRows)
			{
				foreach (var row in this.OfType<ParentRowVM>())
				{
					row.FilteredSubRows = null;
				}
			}
			_sortingOnly = sortingOnly;
			CollectionChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
			_sortingOnly = false;
			if (selectionChanged)
			{
				SelectionChanged?.Invoke(this, EventArgs.Empty);
			}
		}

		/// <summary>Replaces the rows; selected rows that are no longer shown are unselected.</summary>
		internal void SetRows(IEnumerable<RowVM> rows, bool sortingOnly)
		{
			Clear();
			AddRange(rows);
			var shown = new HashSet<RowVM>(this);
			bool selectionLost = _selectionOrder.Any(r => !shown.Contains(r));
			if (selectionLost)
			{
				foreach (var row in _selectionOrder.Where(r => !shown.Contains(r)))
				{
					row.IsSelected = false;
					_selected.Remove(row);
				}
				_selectionOrder.RemoveAll(r => !shown.Contains(r));
			}
			Refresh(sortingOnly, selectionLost, false);
		}
	}
}
