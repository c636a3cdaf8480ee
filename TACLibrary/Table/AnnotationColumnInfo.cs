namespace TACLibrary.Table
{
	/// <summary>
	/// One annotation column to copy from an annotation file into a table.
	/// </summary>
	public class AnnotationColumnInfo
	{
		/// <param name="columnName">Name of the column in the annotation file.</param>
		/// <param name="columnDisplayName">Name of the table column.</param>
		/// <param name="columnKey">Key of the table column.</param>
		/// <param name="subfieldIndex">Zero-based subfield of each assignment to take (subfields are separated by "//"), or -1 for the whole assignment.</param>
		/// <param name="fileColumnIndex">Zero-based index of the column in the file, or -1 to find it by <paramref name="columnName"/>.</param>
		/// <param name="guid">GUID of the table column, or null.</param>
		public AnnotationColumnInfo(string columnName, string columnDisplayName, string columnKey, int subfieldIndex, int fileColumnIndex, string guid)
		{
			ColumnName = columnName;
			ColumnDisplayName = columnDisplayName;
			ColumnKey = columnKey;
			SubfieldIndex = subfieldIndex;
			FileColumnIndex = fileColumnIndex;
			GUID = guid;
		}

		internal string ColumnName { get; }
		internal string ColumnDisplayName { get; }
		internal string ColumnKey { get; }
		internal int SubfieldIndex { get; }
		internal int FileColumnIndex { get; }
		internal string GUID { get; }
	}
}
