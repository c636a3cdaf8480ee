/*
 * Writes one row per pathway item to the writer, between BeginWrite and EndWrite. OfType skips any
 * item that is not a PathwayListItemViewModel, and the column calls follow the same order as the
 * writer's header.
 */
using System.Collections.Generic;
using System.Linq;
using PathwaysViewer;

namespace TACViewerLibrary.Graph.WikiPathways.Export
{
    internal static class PathwayMetrixExport
    {
        public static void Export(IEnumerable<IPathwayListItem> pathwayItems, IPathwayMetrixWriter writer)
        {
            writer.BeginWrite();
            foreach (var item in pathwayItems.OfType<PathwayListItemViewModel>())
            {
                writer.StartRow();

                writer.WriteName(item.Name);
                writer.WriteTotalSets(item.TotalSetsCount);
                writer.WriteUpSetsCount(item.UpSetsCount);
                writer.WriteUpSets(item.UpSets);
                writer.WriteDownSetsCount(item.DownSetsCount);
                writer.WriteDownSets(item.DownSets);
                writer.WriteSignificance(item.Significance);
                writer.WritePValue(item.PValue);

                writer.EndRow();
            }
            writer.EndWrite();
        }
    }
}
