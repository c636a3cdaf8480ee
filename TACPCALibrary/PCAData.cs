using System;
using System.Linq;
using MathNet.Numerics.LinearAlgebra;

namespace TACPCALibrary
{
	/// <summary>
	/// The three coordinates of each point of a PCA plot (one row per point, in the order of the
	/// rows it was made from), with the axis labels.
	/// </summary>
	public class PCAData
	{
		/// <param name="title">Not kept: the graph tab has its own title.</param>
		public PCAData(float[,] values, string xLabel, string yLabel, string zLabel, string title)
		{
			Values = values;
			XLabel = xLabel;
			YLabel = yLabel;
			ZLabel = zLabel;
		}

		/// <summary>
		/// n × 3: the x, y and z of each point.
		/// </summary>
		public float[,] Values { get; }

		public string XLabel { get; }

		public string YLabel { get; }

		public string ZLabel { get; }

		public int Count
		{
			get { return Values.GetLength(0); }
		}

		/// <summary>
		/// Principal component analysis of the samples' signals: genes missing in any sample are left
		/// out, each gene is centred on its mean over the samples, and the samples are projected on
		/// the first three components. The labels give each component's share of the total variance.
		/// Components beyond the n - 1 the samples can span are zero.
		/// </summary>
		public static PCAData Compute(PCADataRow[] rows)
		{
			int n = rows.Length;
			var signals = rows.Select(r => r.GetSignals()).ToArray();
			int[] genes = Enumerable.Range(0, n == 0 ? 0 : signals[0].Length)
				.Where(g => signals.All(s => !float.IsNaN(s[g]) && !float.IsInfinity(s[g]))).ToArray();

			var x = Matrix<double>.Build.Dense(n, genes.Length, (i, k) => signals[i][genes[k]]);
			var means = x.ColumnSums() / Math.Max(n, 1);
			for (int i = 0; i < n; i++)
			{
				x.SetRow(i, x.Row(i) - means);
			}

			// The n × n Gram matrix has the same nonzero eigenvalues as the gene covariance, and its
			// eigenvector u with eigenvalue λ gives the sample scores u·√λ, without a genes × genes matrix.
			var evd = x.TransposeAndMultiply(x).Evd(Symmetricity.Symmetric);
			var eigenValues = evd.EigenValues.Select(v => Math.Max(v.Real, 0)).ToArray();
			int[] order = Enumerable.Range(0, n).OrderByDescending(k => eigenValues[k]).ToArray();
			double total = eigenValues.Sum();

			var values = new float[n, 3];
			var labels = new string[3];
			for (int c = 0; c < 3; c++)
			{
				double share = 0;
				if (c < n)
				{
					int k = order[c];
					share = total > 0 ? eigenValues[k] / total : 0;
					for (int i = 0; i < n; i++)
					{
						values[i, c] = (float)(evd.EigenVectors[i, k] * Math.Sqrt(eigenValues[k]));
					}
				}
				labels[c] = string.Format("PC{0} ({1:0.0}%)", c + 1, share * 100);
			}
			return new PCAData(values, labels[0], labels[1], labels[2], "PCA");
		}
	}
}
