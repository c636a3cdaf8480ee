/*
 * Wraps one PSR together with its table row, copying the PSR's ID, type and genomic position plus
 * three caller-supplied coordinates that are fixed at construction.
 */
using TACLibrary;
using TACResources.Table;

namespace TACViewerLibrary.AltSplice
{
    public class PsrVM : ProbesetVM
    {
        public readonly long TruePosition;
        public readonly long TruncatedPosition;
        public readonly long StructurePosition;

        public GenomicPosition Position { get; private set; }
        public int Index { get; private set; }
        public PsrType Type { get; private set; }
        /// <summary>
        /// Intronic PSRs are drawn 20 wide, and every other type uses IdealPsrWidth, which is 100.
        /// </summary>
        public long StructureWidth { get { return (Type == PsrType.Intronic ? 20 : VisualizationConstants.IdealPsrWidth); } }
        public string PsrID { get; private set; }

        public PsrVM(Psr psr, RowVM row, int index, long truePosition, long truncatedPosition, long structurePosition) : base(row)
        {
            this.PsrID = psr.ID;
            // ID is the row's ID when the base reports data, otherwise the PSR's ID; PsrID always
            // keeps the PSR's ID.
            this.ID = (this.HasData ? row.ID : psr.ID);
            this.Index = index;
            this.Type = psr.Type;
            this.Position = psr.Position;
            this.TruePosition = truePosition;
            this.TruncatedPosition = truncatedPosition;
            this.StructurePosition = structurePosition;
        }
    }
}
