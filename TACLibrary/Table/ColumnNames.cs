namespace TACLibrary.Table
{
	/// <summary>
	/// Keys of well-known table columns.
	/// </summary>
	public static class ColumnNames
	{
		public const string GeneSymbol = "GeneSymbol";
	}
}
