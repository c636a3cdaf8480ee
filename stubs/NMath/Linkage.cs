// Replacement for the outside library CenterSpace NMath (CenterSpace.NMath.Stats.Linkage): only the members the
// project calls (src/Graph/ClusteringPlot/ClusterAnalysis.cs, HierarchicalClusteringData.cs), written from the callers. MathNet.Numerics has no
// linkage functions, so the Lance-Williams formula is written here.
namespace CenterSpace.NMath.Stats
{
	/// <summary>
	/// Linkage functions: the distance from a cluster to the cluster just formed by merging two others.
	/// </summary>
	public static class Linkage
	{
		/// <summary>
		/// Distance from cluster i to the merge of clusters a and b, given d(i,a), d(i,b), d(a,b) and the three cluster sizes.
		/// </summary>
		public delegate double Function(double distanceIA, double distanceIB, double distanceAB, double sizeI, double sizeA, double sizeB);

		/// <summary>
		/// Single linkage (nearest neighbour): the smaller of d(i,a) and d(i,b).
		/// </summary>
		public static readonly Function SingleFunction = (dia, dib, dab, ni, na, nb) => System.Math.Min(dia, dib);

		/// <summary>
		/// Average linkage (UPGMA): the mean distance between the members of the two clusters.
		/// </summary>
		public static readonly Function AverageFunction = (dia, dib, dab, ni, na, nb) => (na * dia + nb * dib) / (na + nb);
	}
}
