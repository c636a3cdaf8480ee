// Replacement for the outside library CenterSpace NMath (CenterSpace.NMath.Stats.StatsFunctions, HypothesisType):
// only the members the project calls (src/Graph/WikiPathways/PathwayListItemViewModel.cs), written from the callers,
// with the hypergeometric distribution of MathNet.Numerics.
using System;
using MathNet.Numerics.Distributions;

namespace CenterSpace.NMath.Stats
{
	/// <summary>
	/// Form of the alternative hypothesis.
	/// </summary>
	public enum HypothesisType
	{
		TwoSided
	}

	/// <summary>
	/// Statistical tests.
	/// </summary>
	public static class StatsFunctions
	{
		/// <summary>
		/// Fisher's exact test of the 2×2 table [[n11, n12], [n21, n22]]: the two-sided p-value is the sum of the
		/// probabilities of every table with the same margins that is no more likely than the observed one.
		/// </summary>
		public static double FishersExactTest(int n11, int n12, int n21, int n22, HypothesisType type)
		{
			int total = n11 + n12 + n21 + n22;
			int row1 = n11 + n12;
			int col1 = n11 + n21;
			var distribution = new Hypergeometric(total, col1, row1);
			double observed = distribution.Probability(n11);
			// Relative tolerance so that tables as likely as the observed one are not lost to rounding.
			double limit = observed * (1 + 1e-7);
			double p = 0;
			for (int k = Math.Max(0, row1 + col1 - total); k <= Math.Min(row1, col1); k++)
			{
				double probability = distribution.Probability(k);
				if (probability <= limit)
					p += probability;
			}
			return Math.Min(1.0, p);
		}
	}
}
