namespace TACLibrary.Analysis
{
	/// <summary>
	/// Event-detection algorithms run by an exon-level analysis. Cosi and MXE run both the
	/// exon-level (event score) and the transcript-level (event pointer) algorithms.
	/// </summary>
	public enum EventAlgorithmOption
	{
		Cosi,
		MXE,
		Exon_Level_Algorithm_Only,
		Transcript_Level_Algorithm_Only
	}
}
