/*
 * Pairs one table row view model with a genomic position and strand; all three are set in the
 * constructor and have private setters, so outside code can only read them.
 */
using TACLibrary;
using TACResources.Table;
using TACResources.ViewModels;

namespace TACViewerLibrary.Graph.ChrSummary
{
    public class ChrDataVM : BaseVM
    {
        public RowVM Row { get; private set; }
        public GenomicPosition Position { get; private set; }
        public Strand Strand { get; private set; }

        public ChrDataVM(RowVM row, GenomicPosition position, Strand strand)
        {
            this.Row = row;
            this.Position = position;
            this.Strand = strand;
        }
    }
}
