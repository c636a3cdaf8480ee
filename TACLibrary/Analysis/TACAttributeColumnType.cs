namespace TACLibrary.Analysis
{
	/// <summary>
	/// Role of a sample attribute (factor) in the analysis; the summary lists them in this order.
	/// </summary>
	public enum TACAttributeColumnType
	{
		/// <summary>The attribute that defines the compared groups.</summary>
		GroupLabel,
		/// <summary>A batch effect removed by the analysis.</summary>
		Batch,
		/// <summary>Pairs samples (e.g. the same subject).</summary>
		Pairing,
		/// <summary>A random factor.</summary>
		Random,
		/// <summary>Not used by the analysis (also the residual of the sources of variation).</summary>
		Others
	}

	/// <summary>
	/// Display names of <see cref="TACAttributeColumnType"/>.
	/// </summary>
	public static class TACAttributeColumnTypeNameConverter
	{
		public static string GetTACAttributeColumnName(TACAttributeColumnType type)
		{
			switch (type)
			{
				case TACAttributeColumnType.GroupLabel: return "Group";
				case TACAttributeColumnType.Batch: return "Batch Effect";
				case TACAttributeColumnType.Pairing: return "Paired";
				case TACAttributeColumnType.Random: return "Random Factor";
				default: return "Other";
			}
		}
	}
}
