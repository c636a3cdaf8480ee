/*
 * Event data for a highlight notification that carries the pathway list items picked out by a gene
 * selection.
 */
using PathwaysViewer;
using System;
using System.Collections.Generic;
using TACLibrary.Table;

namespace TACViewerLibrary.Graph.WikiPathways
{
	public class ItemsHighlightedEventArgs : EventArgs
	{
		public IEnumerable<IPathwayListItem> Items { get; private set; }

		public ItemsHighlightedEventArgs(IEnumerable<IPathwayListItem> items)
		{
			Items = items;
		}
	}
}
