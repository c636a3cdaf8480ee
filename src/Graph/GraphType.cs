/*
 * Declares GraphType, which lists fifteen graph kinds. The Serializable attribute lets it take
 * part in .NET binary serialization.
 */
using System;

namespace TACViewerLibrary.Graph
{
    [Serializable]
    public enum GraphType
    {
        SignalScatterPlot,
        SignalBoxPlot,
        FCScatterPlot,
        FCVolcanoPlot,
        PCAPlot,
        HistogramPlot,
        LinePlot,
        BarPlot,
        ClusteringPlot,
        WikiPathways,
        ChrSummary,
        EGAClusterPlot,
        DistanceMatrix,
        ProbesetDetail,
        Splicing3DLinePlot
    }
}
