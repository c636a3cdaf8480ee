/*
 * Tests RowFilter, saved table view settings and RowCollection selection using rows built in
 * memory. A small value retriever maps row indices to values, so each test chooses which rows have
 * a value and which are missing. Two filters on one column pass a row if either one matches, every
 * filtered column must pass, sub-row filters decide a parent through its sub-rows, and sorting
 * puts missing values last.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TACResources.Table;
using Xunit;

namespace TACViewer.Tests
{
	public class TableTests
	{
		/// <summary>Values of a column by row index; a missing key is a missing value.</summary>
		private class Values : IValueRetriever<IComparable>
		{
			private readonly Dictionary<int, IComparable> _values;

			public Values(Dictionary<int, IComparable> values)
			{
				_values = values;
			}

			public bool TryGetValue(IRow row, out IComparable value)
			{
				// The lookup uses the row's RowIndex, so parent rows and sub-rows are each matched
				// on their own index.
				return _values.TryGetValue(row.RowIndex, out value);
			}
		}

		private static RowVM[] Rows(int count)
		{
			// Row i gets ID "r" + i and index i, so indices equal array positions.
			return Enumerable.Range(0, count).Select(i => new RowVM("r" + i, i)).ToArray();
		}

		[Fact]
		public void FoldChangeCutOffKeepsRowsBeyondEitherSignAndMissingValuesFail()
		{
			var rows = Rows(5);
			var foldChange = new Values(new Dictionary<int, IComparable> { { 0, 3f }, { 1, -2.5f }, { 2, 1.5f }, { 3, -1f } });
			// Row 0 passes because 3 > 2, and row 1 passes because -2.5 < -2. Row 2 (1.5) and row
			// 3 (-1) match neither filter, and row 4 has no value, so it fails.
			var filters = new[] { new NumberFilterVM("2", ">"), new NumberFilterVM("-2", "<") };

			RowFilter.Apply(rows, new List<ColumnFilter> { new ColumnFilter(foldChange, filters) }, new List<ColumnFilter>());

			Assert.Equal(new[] { true, true, false, false, false }, rows.Select(r => r.PassedFilter));
		}

		[Fact]
		public void EveryFilteredColumnMustPassAndTextFiltersIgnoreCase()
		{
			var rows = Rows(3);
			var pValue = new Values(new Dictionary<int, IComparable> { { 0, 0.01f }, { 1, 0.2f }, { 2, 0.03f } });
			var expressed = new Values(new Dictionary<int, IComparable> { { 0, true }, { 1, true }, { 2, false } });
			var symbol = new Values(new Dictionary<int, IComparable> { { 0, "TP53" }, { 1, "tp53" }, { 2, "EGFR" } });

			// Row 0 passes every column, and its symbol column passes only because "In List"
			// ignores case: TP53 matches tp53 in the semicolon-separated list. Row 1 fails the
			// p-value cut at 0.2, and row 2 fails the "T" filter on false.
			RowFilter.Apply(rows, new List<ColumnFilter>
			{
				new ColumnFilter(pValue, new[] { new NumberFilterVM("0.05", "<") }),
				new ColumnFilter(expressed, new[] { new StringFilterVM("T", "Equals") }),
				new ColumnFilter(symbol, new[] { new StringFilterVM("egfr; tp53", "In List"), new StringFilterVM(null, "Equals") }),
			}, new List<ColumnFilter>());

			Assert.Equal(new[] { true, false, false }, rows.Select(r => r.PassedFilter));
		}

		[Fact]
		public void ParentRowPassesWhenOneOfItsSubRowsPasses()
		{
			var parents = new[]
			{
				new ParentRowVM("tc0", 0, new IRow[] { new SubRow(0), new SubRow(1) }),
				new ParentRowVM("tc1", 1, new IRow[] { new SubRow(2) }),
			};
			// Sub-rows 0 and 1 belong to tc0 and sub-row 2 to tc1. Only sub-row 1 (4 > 2) passes,
			// so only tc0 passes.
			var spliceIndex = new Values(new Dictionary<int, IComparable> { { 0, 0.5f }, { 1, 4f }, { 2, 1f } });

			// The second list holds the sub-row filters; the first list, for parent-row filters,
			// is empty here.
			RowFilter.Apply(parents, new List<ColumnFilter>(), new List<ColumnFilter> { new ColumnFilter(spliceIndex, new[] { new NumberFilterVM("2", ">") }) });

			Assert.True(parents[0].PassedFilter);
			Assert.Equal(new[] { 1 }, parents[0].FilteredSubRows.Select(s => s.RowIndex));
			Assert.False(parents[1].PassedFilter);
			// FilteredSubRows holds only the passing sub-rows, while FullSubRows keeps them all.
			Assert.Equal(2, parents[0].FullSubRows.Length);
		}

		[Fact]
		public void SortPutsMissingValuesLastInBothDirectionsAndKeepsSavedOrderOtherwise()
		{
			var rows = Rows(4);
			var values = new Values(new Dictionary<int, IComparable> { { 0, 2f }, { 2, 5f }, { 3, 1f } });

			// With true the order is 5, 2, 1 (rows 2, 0, 3), and with false it is 1, 2, 5 (rows 3,
			// 0, 2). Row 1 has no value and comes last both times.
			Assert.Equal(new[] { 2, 0, 3, 1 }, RowFilter.Sort(rows, values, true).Select(r => r.RowIndex));
			Assert.Equal(new[] { 3, 0, 2, 1 }, RowFilter.Sort(rows, values, false).Select(r => r.RowIndex));
			// The saved indices 3 and 1 come first in that order, followed by the remaining rows
			// in their current order.
			Assert.Equal(new[] { 3, 1, 0, 2 }, RowFilter.SortByRowIndices(rows, new[] { 3, 1 }).Select(r => r.RowIndex));
		}

		[Fact]
		public void SavedViewRestoresFiltersAndFollowsTheCurrentContrast()
		{
			var view = new TableViewSetting("Mine", false, true);
			// With ContrastIndex -1 the column follows the current contrast: once restored, it
			// matches contrast 3 when 3 is current but not contrast 1.
			var foldChange = new ColumnSetting { ColumnKey = "fold_change", ContrastIndex = -1, IsVisible = true, ColumnOrderIndex = 2, ColumnWidth = 90, SortDirection = ColumnSortDirection.Descending };
			foldChange.Filters.Add("2");
			foldChange.FilterSelectedModes.Add(">");
			view.Columns.Add(foldChange);
			view.Columns.Add(new ColumnSetting { ColumnKey = "GeneSymbol", IsVisible = true });

			var restored = TableViewSetting.Deserialize(TableViewSetting.Serialize(new[] { view })).Single();

			Assert.Equal("Mine", restored.Name);
			Assert.False(restored.IsDefault);
			var column = restored.Columns[0];
			Assert.Equal(new[] { "2" }, column.Filters);
			Assert.Equal(new[] { ">" }, column.FilterSelectedModes);
			Assert.Equal(ColumnSortDirection.Descending, column.SortDirection);
			Assert.True(column.Matches("fold_change", 3, 3));
			Assert.False(column.Matches("fold_change", 1, 3));
			// A column saved without a contrast matches by key when given a null contrast index.
			Assert.True(restored.Columns[1].Matches("GeneSymbol", null, 3));
			// Null setting text yields an empty collection rather than null.
			Assert.Empty(TableViewSetting.Deserialize(null));
		}

		[Fact]
		public void SelectionIsKeptInTheCollectionAndDroppedForRowsNoLongerShown()
		{
			var rows = Rows(4);
			var collection = new RowCollection();
			collection.SetRows(rows, false);
			int changes = 0;
			collection.SelectionChanged += (s, e) => changes++;

			collection.Select(new List<RowVM> { rows[1], rows[3] });
			// The same two rows, given in another order and another collection type, are not a
			// change, so only one SelectionChanged is counted.
			collection.Select(new HashSet<RowVM> { rows[3], rows[1] });

			Assert.Equal(1, changes);
			Assert.Equal(new[] { 1, 3 }, collection.SelectedRows.Select(r => r.RowIndex));
			Assert.True(rows[3].IsSelected);

			// Row 3 is no longer among the rows, so it leaves the selection, its IsSelected is
			// cleared and a second change is raised.
			collection.SetRows(rows.Take(2), true);

			Assert.Equal(new[] { 1 }, collection.SelectedRows.Select(r => r.RowIndex));
			Assert.False(rows[3].IsSelected);
			Assert.Equal(2, changes);

			collection.ClearSelection();
			Assert.Equal(0, collection.SelectionCount);
		}
	}
}
