using System;
using System.Collections.Generic;

namespace TACLibrary.Table
{
	/// <summary>
	/// Column store of one result table (sample_table, tc_table or pj_table).
	/// </summary>
	public interface ITableAccessor
	{
		string TableName { get; }

		/// <summary>Key of the column that holds the row IDs.</summary>
		string IDColumnKey { get; }

		int RowCount { get; }

		IEnumerable<ColumnInfo> Columns { get; }

		/// <summary>
		/// The column, read for the reversed comparison when <paramref name="inverse"/> is set
		/// (fold changes change sign, group-1 and group-2 columns swap). Throws <see cref="KeyNotFoundException"/> when it is missing.
		/// </summary>
		ITableColumn<T> GetColumn<T>(ColumnIdentifier id, bool inverse = false);

		/// <summary>Like <see cref="GetColumn{T}"/>, but null when the column is missing.</summary>
		ITableColumn<T> TryGetColumn<T>(ColumnIdentifier id, bool inverse = false);

		/// <summary>Column metadata, or null when the column is missing.</summary>
		ColumnInfo GetColumnInfo(ColumnIdentifier id, bool inverse);

		bool HasColumn(ColumnIdentifier id);

		/// <summary>Adds a column of missing values (or returns the existing one with that id); it is saved with the result.</summary>
		ITableColumn<T> AddColumn<T>(ColumnInfo info);

		/// <summary>Row ID to row index.</summary>
		Dictionary<string, int> GetMappings();

		/// <summary>
		/// Rows of this table that are children of row <paramref name="parentRow"/> of the parent table
		/// (pj_table rows of a tc_table row); empty for tables without a parent table.
		/// </summary>
		int[] GetSubRowIndices(int parentRow);

		event Action<ITableAccessor, List<TableAccessorColumnChangeEventArgs>> ColumnsChanged;

		void RaiseColumnsChangedEvent(List<TableAccessorColumnChangeEventArgs> changes);
	}
}
