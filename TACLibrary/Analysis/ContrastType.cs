namespace TACLibrary.Analysis
{
	/// <summary>
	/// Kind of a contrast of the contrast matrix.
	/// </summary>
	public enum ContrastType
	{
		/// <summary>A comparison of two groups.</summary>
		Pairwise,
		/// <summary>One level of a factor.</summary>
		FactorLevel,
		/// <summary>Pseudo-contrast over all conditions: all levels of a factor, with a baseline; its comparisons
		/// are the Pairwise contrasts between its levels. Factor and OneWayDisjoinedStatistics are other names of
		/// it: the all-conditions tables are built for AllConditions, and their default views test the other names.</summary>
		AllConditions,
		Factor = AllConditions,
		OneWayDisjoinedStatistics = AllConditions,
		FoldChange,
		Interaction,
		SubContrast,
		SingleGroup,
		OneWayAnova,
		TwoGroupPairComparison,
		Splicing,
		QC,
		NotAnalyzed,
		Others
	}
}
