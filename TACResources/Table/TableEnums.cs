namespace TACResources.Table
{
	/// <summary>
	/// How a column sorts the rows. Ascending and Descending sort the table by the column; Asc and Desc
	/// leave it unsorted but name the direction of its first sort; GroupHierarchicalCluster leaves the
	/// rows in the table's saved order (the clustering order of the samples).
	/// </summary>
	public enum ColumnSortDirection
	{
		None,
		Ascending,
		Descending,
		Asc,
		Desc,
		GroupHierarchicalCluster,
	}

	/// <summary>
	/// The filter mode of a column, kept with its view; the summary joins the column's filters by its name.
	/// </summary>
	public enum ColumnFilterMode
	{
		None,
		NoFilter,
		Filter,
		Threshold,
		Equals,
		Remove,
	}

	/// <summary>
	/// How a row was opened.
	/// </summary>
	public enum RowOpenAction
	{
		DoubleClick,
		EnterKey,
	}

	/// <summary>
	/// An entry of a table's row menu, known by its text.
	/// </summary>
	public class TableRowAction
	{
		public TableRowAction(string actionString)
		{
			ActionString = actionString;
		}

		public string ActionString { get; private set; }
	}
}
