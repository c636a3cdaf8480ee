namespace TACPCALibrary
{
	/// <summary>
	/// What the three coordinates of a PCA plot are.
	/// </summary>
	public enum PCADataType
	{
		/// <summary>
		/// The first three principal components of the sample signals.
		/// </summary>
		SampleSignals,

		/// <summary>
		/// The precomputed coordinates of the part cluster_coord.txt.
		/// </summary>
		EGAClusterCoord
	}
}
