/*
 * Holds gene counts for a summary, per group: each group records its row count and how many
 * filter-passing rows were up- or down-regulated. HasGroups is true only when there is more than
 * one group.
 */
using System.Collections.Generic;

namespace TACViewerLibrary.Summary
{
    public class GeneSummaryData
    {
        // There is only one group wrapping the entire table data
        public bool HasGroups => Groups.Count > 1;

        public List<GeneGroupSummaryData> Groups { get; set; }

        public GeneSummaryData()
        {
            Groups = new List<GeneGroupSummaryData>();
        }
    }

    public class GeneGroupSummaryData
    {
        public string Name { get; private set; }
        public int Total { get; set; }
        public int Up { get; set; }
        public int Down { get; set; }

        public GeneGroupSummaryData(string name)
        {
            Name = name;
        }
    }
}
