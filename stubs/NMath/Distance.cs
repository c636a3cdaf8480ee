// Replacement for the outside library CenterSpace NMath (CenterSpace.NMath.Stats.Distance): only the members the
// project calls (src/Graph/ClusteringPlot/ClusterAnalysis.cs, HierarchicalClusteringData.cs), written from the callers, over MathNet.Numerics.
using CenterSpace.NMath.Core;

namespace CenterSpace.NMath.Stats
{
	/// <summary>
	/// Distance functions between two observations.
	/// </summary>
	public static class Distance
	{
		/// <summary>
		/// Distance between two observations.
		/// </summary>
		public delegate double Function(DoubleVector data1, DoubleVector data2);

		/// <summary>
		/// Euclidean distance.
		/// </summary>
		public static readonly Function EuclideanFunction = (a, b) => MathNet.Numerics.Distance.Euclidean(a.Vector, b.Vector);
	}
}
