/*
 * Immutable metadata of one table column; the constructor stores each argument as given, and the
 * table reads and saves these values as the column's five header cells.
 */
namespace TACLibrary.Table
{
	/// <summary>
	/// Metadata of one table column.
	/// </summary>
	public class ColumnInfo
	{
		/// <summary>
		/// The guid defaults to null, which annotation columns pass through from their own column
		/// description.
		/// </summary>
		public ColumnInfo(ColumnIdentifier id, string columnName, TableColumnType columnType, TableValueType valueType, bool isNullable, string guid = null)
		{
			ColumnID = id;
			ColumnName = columnName;
			ColumnType = columnType;
			ValueType = valueType;
			IsNullable = isNullable;
			GUID = guid;
		}

		public ColumnIdentifier ColumnID { get; }
		public string ColumnName { get; }
		public TableColumnType ColumnType { get; }
		public TableValueType ValueType { get; }
		public bool IsNullable { get; }
		public string GUID { get; }
	}
}
