namespace TACLibrary.Table
{
	/// <summary>
	/// One column of a table, whatever its value type.
	/// </summary>
	public interface ITableColumn
	{
		string ColumnName { get; }

		/// <summary>Marks the column to be written back into the result by the next <see cref="TACResult.Save"/>.</summary>
		void Save();

		/// <summary>Makes the value of a row missing.</summary>
		void RemoveValue(int rowIndex);
	}

	/// <summary>
	/// One column of a table with values of type T.
	/// </summary>
	public interface ITableColumn<T> : ITableColumn
	{
		/// <summary>Returns false when the row has no value.</summary>
		bool TryGetValue(int rowIndex, out T value);

		void SetValue(int rowIndex, T value);

		/// <summary>Sets the values of all rows, in row order.</summary>
		void SetValues(T[] values);
	}

	/// <summary>
	/// Reading helpers for <see cref="ITableColumn{T}"/>.
	/// </summary>
	public static class TableColumnExtensions
	{
		/// <summary>The value of a row, or default(T) when it is missing.</summary>
		public static T GetValue<T>(this ITableColumn<T> column, int rowIndex)
		{
			return GetValue(column, rowIndex, default(T));
		}

		/// <summary>The value of a row, or <paramref name="defaultValue"/> when it is missing.</summary>
		public static T GetValue<T>(this ITableColumn<T> column, int rowIndex, T defaultValue)
		{
			T value;
			return column.TryGetValue(rowIndex, out value) ? value : defaultValue;
		}
	}
}
