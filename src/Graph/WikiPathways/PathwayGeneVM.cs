using System.Collections.Generic;
using System.Linq;

namespace TACViewerLibrary.Graph.WikiPathways
{
	/// <summary>
	/// A gene of a pathway with the table rows for it that pass the filter; it is up- or
	/// down-regulated when one of those rows has a positive or negative fold change (both can hold).
	/// </summary>
	public sealed class PathwayGeneVM
	{
		public PathwayGeneVM(List<PathwayRowData> rows)
		{
			Rows = rows;
		}

		public IEnumerable<PathwayRowData> Rows { get; }

		public bool IsUpRegulated => Rows.Any(row => row.FoldChange > 0);

		public bool IsDownRegulated => Rows.Any(row => row.FoldChange < 0);
	}
}
