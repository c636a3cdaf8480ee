namespace TACLibrary
{
	/// <summary>
	/// Kind of analysis that produced a result; <see cref="Utils.GetAnalysisTypeName"/> gives the display names.
	/// </summary>
	public enum AnalysisType
	{
		Primary_Gene,
		Primary_Exon,
		AS_Conservative,
		AS_Extended,
		AnOVa,
		EmpiricalBayes,
		Expression,
		FusionRPKM,
		GroupWise_2Factors,
		GroupWise_3Factors,
		Template,
		Text
	}
}
