/*
 * Declares ClusterNodeType with two members, Leave and Linkage.
 */
namespace TACViewerLibrary.Graph.ClusteringPlot
{
    public enum ClusterNodeType { Leave, Linkage }
}
