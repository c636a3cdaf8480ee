/*
 * Immutable record of one column change, handed in a list to ColumnsChanged handlers by
 * RaiseColumnsChangedEvent.
 */
namespace TACLibrary.Table
{
	/// <summary>
	/// One column change reported by <see cref="ITableAccessor.ColumnsChanged"/>.
	/// </summary>
	public class TableAccessorColumnChangeEventArgs
	{
		/// <summary>
		/// Stores the column, the kind of change and the column's type unchanged.
		/// </summary>
		public TableAccessorColumnChangeEventArgs(ColumnIdentifier id, TableAccessorColumnEvent eventType, TableColumnType columnType)
		{
			ID = id;
			EventType = eventType;
			ColumnType = columnType;
		}

		public ColumnIdentifier ID { get; }
		public TableAccessorColumnEvent EventType { get; }
		public TableColumnType ColumnType { get; }
	}
}
