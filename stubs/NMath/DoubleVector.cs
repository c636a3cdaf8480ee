// Replacement for the outside library CenterSpace NMath (CenterSpace.NMath.Core.DoubleVector): only the members the
// project calls (src/Graph/ClusteringPlot/ClusterAnalysis.cs, HierarchicalClusteringData.cs), written from the callers, over MathNet.Numerics.
using MathNet.Numerics.LinearAlgebra;

namespace CenterSpace.NMath.Core
{
	/// <summary>
	/// Dense vector of doubles.
	/// </summary>
	public class DoubleVector
	{
		internal readonly Vector<double> Vector;

		public DoubleVector(double[] values)
		{
			Vector = Vector<double>.Build.DenseOfArray(values);
		}

		public DoubleVector(int length)
		{
			Vector = Vector<double>.Build.Dense(length);
		}

		internal DoubleVector(Vector<double> vector)
		{
			Vector = vector;
		}

		public int Length
		{
			get { return Vector.Count; }
		}

		public double this[int index]
		{
			get { return Vector[index]; }
			set { Vector[index] = value; }
		}

		public DoubleVector Clone()
		{
			return new DoubleVector(Vector.Clone());
		}
	}
}
