namespace TACLibrary.Analysis
{
	/// <summary>
	/// Kind of a contrast of the contrast matrix.
	/// </summary>
	public enum ContrastType
	{
		/// <summary>A comparison of two groups.</summary>
		Pairwise,
		/// <summary>All levels of a factor, with a baseline; its comparisons are the Pairwise contrasts between its levels.</summary>
		Factor,
		/// <summary>One level of a factor.</summary>
		FactorLevel,
		/// <summary>Pseudo-contrast over all conditions.</summary>
		AllConditions,
		FoldChange,
		Interaction,
		SubContrast,
		SingleGroup,
		OneWayAnova,
		OneWayDisjoinedStatistics,
		TwoGroupPairComparison,
		Splicing,
		QC,
		NotAnalyzed,
		Others
	}
}
