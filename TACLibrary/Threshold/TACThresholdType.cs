namespace TACLibrary.Threshold
{
	/// <summary>
	/// Rule of a sample threshold.
	/// </summary>
	public enum TACThresholdType
	{
		/// <summary>Passes when the QC metric is at least Value2.</summary>
		Minimum,
		/// <summary>Passes when the QC metric is at most Value2.</summary>
		Maximum,
		/// <summary>Passes when every sub-threshold passes (<see cref="CategorySampleThreshold"/>).</summary>
		Category
	}
}
