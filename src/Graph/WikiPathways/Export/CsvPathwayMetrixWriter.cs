/*
 * Configures the base writer for semicolon-separated columns, comma-joined lists and double-quoted
 * values.
 */
namespace TACViewerLibrary.Graph.WikiPathways.Export
{
    class CsvPathwayMetrixWriter : PathwayMetrixWriter
    {
        protected override string ColumnDelimiter => ";";
        protected override string ListDelimiter => ",";
        protected override string ValueFormatString => "\"{0}\"";
    }
}
