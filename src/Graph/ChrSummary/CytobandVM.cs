using TACLibrary;

namespace TACViewerLibrary.Graph.ChrSummary
{
	/// <summary>
	/// One cytogenic band of a chromosome: where it lies and how it stains.
	/// </summary>
	public class CytobandVM
	{
		public GenomicPosition Position { get; private set; }
		public GieStain Stain { get; private set; }

		public CytobandVM(Cytoband cytoband)
		{
			Position = new GenomicPosition(cytoband.Start, cytoband.Stop);
			Stain = cytoband.Stain;
		}
	}
}
