/*
 * A node in a graph over table rows, holding its row, its links and its view flags. Nodes created
 * with empty true, or later emptied, all share the one static EmptyLinks set. VisitedFlag starts
 * at -1.
 */
using System.Collections.Generic;
using TACResources.Table;

namespace TACViewerLibrary.TargetMapping
{
	public class MappingNode
	{
		internal static readonly HashSet<MappingNode> EmptyLinks = new HashSet<MappingNode>();

		public readonly RowVM Data;
		public readonly bool IsFirst;

		public HashSet<MappingNode> Links { get; private set; }
		public bool IsFilteredOut { get; set; }
		public bool IsExpanded { get; set; }

		public int VisitedFlag { get; set; }
		public bool IsHighlighted { get; set; }
		public bool IsRootNode { get; set; }

		public MappingNode( RowVM data, bool isFirst, bool empty = false )
		{
			Data = data;
			IsFirst = isFirst;
			Links = empty ? EmptyLinks : new HashSet<MappingNode>();
			VisitedFlag = -1;
		}

		internal void SetToEmptyLinks()
		{
			Links = EmptyLinks;
		}
	}
}
