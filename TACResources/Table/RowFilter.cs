using System;
using System.Collections.Generic;
using System.Linq;

namespace TACResources.Table
{
	/// <summary>
	/// The filter and sort rules of a table, over the values of its columns.
	/// </summary>
	internal static class RowFilter
	{
		/// <summary>
		/// Marks each row passed or failed. A row passes a column when any of the column's valid filters
		/// passes its value, and passes when it passes every filtered column. The sub-rows of a parent row
		/// are filtered by the sub-row columns alike; the parent then passes those columns when some
		/// sub-row passes.
		/// </summary>
		public static void Apply(IEnumerable<RowVM> rows, List<ColumnFilter> rowFilters, List<ColumnFilter> subRowFilters)
		{
			foreach (var row in rows)
			{
				bool passed = rowFilters.All(f => f.Passes(row));
				var parent = row as ParentRowVM;
				if (parent != null)
				{
					parent.FilteredSubRows = subRowFilters.Count == 0 ? null : parent.FullSubRows.Where(s => subRowFilters.All(f => f.Passes(s)));
					passed = passed && (subRowFilters.Count == 0 || parent.FilteredSubRows.Any());
				}
				row.PassedFilter = passed;
			}
		}

		/// <summary>
		/// The rows ordered by a column's values (text ignoring case), keeping the order of equal rows;
		/// rows without a value come last in either direction.
		/// </summary>
		public static RowVM[] Sort(IEnumerable<RowVM> rows, IValueRetriever<IComparable> key, bool descending)
		{
			var keyed = rows.Select(r =>
			{
				IComparable value;
				return new KeyValuePair<RowVM, IComparable>(r, key.TryGetValue(r, out value) ? value : null);
			}).ToList();
			var withValue = keyed.Where(k => k.Value != null);
			var ordered = descending ? withValue.OrderByDescending(k => k.Value, ValueComparer.Instance) : withValue.OrderBy(k => k.Value, ValueComparer.Instance);
			return ordered.Concat(keyed.Where(k => k.Value == null)).Select(k => k.Key).ToArray();
		}

		/// <summary>The rows in a saved order of row indices; rows missing from it follow in their own order.</summary>
		public static RowVM[] SortByRowIndices(IEnumerable<RowVM> rows, int[] order)
		{
			var position = new Dictionary<int, int>();
			for (int i = 0; i < order.Length; i++)
			{
				position[order[i]] = i;
			}
			int value;
			return rows.OrderBy(r => position.TryGetValue(r.RowIndex, out value) ? value : int.MaxValue).ToArray();
		}

		private class ValueComparer : IComparer<IComparable>
		{
			public static readonly ValueComparer Instance = new ValueComparer();

			public int Compare(IComparable x, IComparable y)
			{
				var a = x as string;
				var b = y as string;
				return a != null && b != null ? string.Compare(a, b, StringComparison.CurrentCultureIgnoreCase) : x.CompareTo(y);
			}
		}
	}

	/// <summary>
	/// The valid filters of one column with the retriever of its values.
	/// </summary>
	internal class ColumnFilter
	{
		private readonly IValueRetriever<IComparable> _values;
		private readonly List<FilterVM> _filters;

		public ColumnFilter(IValueRetriever<IComparable> values, IEnumerable<FilterVM> filters)
		{
			_values = values;
			_filters = filters.Where(f => f.IsValid).ToList();
		}

		public bool Passes(IRow row)
		{
			IComparable value;
			bool hasValue = _values.TryGetValue(row, out value);
			return _filters.Any(f => f.Passes(hasValue, value));
		}
	}
}
