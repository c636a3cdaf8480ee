using System.Collections.Generic;

namespace TACPCALibrary
{
	/// <summary>
	/// One point of a PCA plot: a sample, with its signals over all genes and its factor values.
	/// </summary>
	public abstract class PCADataRow
	{
		/// <summary>
		/// Factor values by column key; empty unless the row was made with its factors.
		/// </summary>
		public Dictionary<string, string> Factors { get; } = new Dictionary<string, string>();

		/// <summary>
		/// The sample's signal for each gene, in gene order (NaN where missing).
		/// </summary>
		public abstract float[] GetSignals();
	}
}
