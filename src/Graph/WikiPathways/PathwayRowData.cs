using TACResources.Table;

namespace TACViewerLibrary.Graph.WikiPathways
{
	/// <summary>
	/// One table row of a pathway gene with its fold change and p-value for the current contrast
	/// (NaN when the table has no such column).
	/// </summary>
	public sealed class PathwayRowData
	{
		public PathwayRowData(RowVM row, float foldChange, float pValue)
		{
			Row = row;
			FoldChange = foldChange;
			PValue = pValue;
		}

		public RowVM Row { get; }
		public float FoldChange { get; }
		public float PValue { get; }
	}
}
