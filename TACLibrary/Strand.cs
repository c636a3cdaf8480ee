namespace TACLibrary
{
	/// <summary>
	/// Strand of a genomic feature. The names of each direction are aliases of one value
	/// (table cells hold "+" or "-").
	/// </summary>
	public enum Strand
	{
		Unknown = 0,
		Plus = 1,
		Forward = Plus,
		Positive = Plus,
		Minus = 2,
		Reverse = Minus,
		Revert = Minus,
		Negative = Minus
	}
}
