/*
 * Declares ExportType, with Image and Print, and IPathwayMetrixWriter for writing rows of pathway
 * metrics. The writer pairs BeginWrite with EndWrite and StartRow with EndRow. It has one write
 * method per row field: name, total sets, up and down set counts and names, a float significance
 * and a double p-value.
 */
using Microsoft.Msagl.Core.DataStructures;
using Microsoft.Msagl.Drawing;
using Pathways.UI;
using WikiPathways.Client;
using TACViewerLibrary.Graph.WikiPathways.Cache;
using TACLibrary.Table;
using System.Collections.Generic;
using System.Windows;
namespace TACViewerLibrary.Graph.WikiPathways.Export
{
    /// <summary>
    /// Options for exporting the WikiPathways graph, depending on where to export to
    /// </summary>
    public enum ExportType { Image, Print}

    interface IPathwayMetrixWriter
    {
        void BeginWrite();
        void EndWrite();
        void StartRow();
        void EndRow();
        void WriteName(string name);
        void WriteTotalSets(int totalSetsCount);
        void WriteUpSetsCount(int upSetsCount);
        void WriteUpSets(IEnumerable<string> upSets);
        void WriteDownSetsCount(int downSetsCount);
        void WriteDownSets(IEnumerable<string> downSets);
        void WriteSignificance(float significance);
        void WritePValue(double pvalue);
    }
}
