/*
 * Tab-separated variant: columns are split by tabs, list items are joined by commas, and values
 * are written unchanged through "{0}".
 */
namespace TACViewerLibrary.Graph.WikiPathways.Export
{
    internal class TsvPathwayMetrixWriter : PathwayMetrixWriter
    {
        protected override string ColumnDelimiter
        {
            get { return "\t"; }
        }

        protected override string ListDelimiter
        {
            get { return ","; }
        }

        protected override string ValueFormatString
        {
            get { return "{0}"; }
        }
    }
}
