// Replacement for the outside library CenterSpace NMath (CenterSpace.NMath.Core.DoubleMatrix): only the members the
// project calls (src/Graph/ClusteringPlot/ClusterAnalysis.cs, HierarchicalClusteringData.cs), written from the callers, over MathNet.Numerics.
using MathNet.Numerics.LinearAlgebra;

namespace CenterSpace.NMath.Core
{
	/// <summary>
	/// Dense matrix of doubles.
	/// </summary>
	public class DoubleMatrix
	{
		private readonly Matrix<double> _matrix;

		public DoubleMatrix(int rows, int cols)
		{
			_matrix = Matrix<double>.Build.Dense(rows, cols);
		}

		private DoubleMatrix(Matrix<double> matrix)
		{
			_matrix = matrix;
		}

		public int Rows
		{
			get { return _matrix.RowCount; }
		}

		public double this[int row, int col]
		{
			get { return _matrix[row, col]; }
			set { _matrix[row, col] = value; }
		}

		/// <summary>
		/// A copy of the given row.
		/// </summary>
		public DoubleVector Row(int row)
		{
			return new DoubleVector(_matrix.Row(row));
		}

		public DoubleMatrix Clone()
		{
			return new DoubleMatrix(_matrix.Clone());
		}
	}
}
