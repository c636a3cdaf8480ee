using System.Collections.Generic;

namespace TACPCALibrary
{
	/// <summary>
	/// One point of a PCA plot: a sample, with its signals over all genes and its factor values.
	/// </summary>
	public abstract class PCADataRow
	{
		protected PCADataRow(string id, int rowIndex)
		{
			ID = id;
			RowIndex = rowIndex;
			Factors = new Dictionary<string, string>();
		}

		public string ID { get; }

		/// <summary>
		/// Row index of the sample in the sample table.
		/// </summary>
		public int RowIndex { get; }

		/// <summary>
		/// Factor values by column key; empty unless the row was made with its factors.
		/// </summary>
		public Dictionary<string, string> Factors { get; }

		/// <summary>
		/// The sample's signal for each gene, in gene order (NaN where missing).
		/// </summary>
		public abstract float[] GetSignals();
	}
}
