/*
 * Positions an exon in three view modes. The true and truncated positions come from the caller,
 * while the structure-view position and width are derived from the PSRs. The constructor collects
 * the PSRs that lie inside the exon. If one of them starts where the exon starts and one ends
 * where it ends, the exon spans those two in structure coordinates; otherwise start and end are
 * found by scanning the PSR list. GetPosition picks the coordinate for a view mode.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using TACLibrary;

namespace TACViewerLibrary.AltSplice
{
    public class ExonVM
    {
        public string ID { get; private set; }
        public GenomicPosition Position { get; private set; }
        public List<PsrVM> Intersections { get; private set; }
        public string IndexString { get; set; }

        public readonly long TruncatedPosition;
        public readonly long TruePosition;
        public readonly long StructurePosition;
        public readonly long StructureWidth;
        /// <summary>
        /// Any view mode other than the three listed throws NotSupportedException.
        /// </summary>
        public long GetPosition(GenomicViewMode viewMode)
        {
            switch (viewMode)
            {
                case GenomicViewMode.StructureView:
                    return this.StructurePosition;
                case GenomicViewMode.GenomicView:
                    return this.TruePosition;
                case GenomicViewMode.TruncatedView:
                    return this.TruncatedPosition;
                default:
                    throw new NotSupportedException(string.Format("The viewMode {0} is not supported.", viewMode));
            }
        }

        public ExonVM(Exon exon, long truePosition, long truncatedPosition, List<PsrVM> psrs, Strand strand)
        {
            this.TruePosition = truePosition;
            this.TruncatedPosition = truncatedPosition;

            ID = exon.ID;
            Position = exon.Position;
            Intersections = new List<PsrVM>();
            foreach (var psr in psrs)
            {
                // Intersections keeps the PSRs whose positions are contained in the exon's
                // position, in the order of psrs.
                if (exon.Position.Contains(psr.Position))
                {
                    Intersections.Add(psr);
                }
            }
            PsrVM firstPsr = null, lastPsr = null;
            if (Intersections.Count > 0)
            {
                foreach (var psr in Intersections)
                {
                    if (psr.Position.Start == Position.Start) firstPsr = psr;
                    if (psr.Position.End == Position.End) lastPsr = psr;
                }
            }
            // On the reverse strand the PSR matching the exon's end supplies the structure start,
            // and the one matching its start supplies the structure end.
            if (firstPsr != null && lastPsr != null)
            {
                if (strand == Strand.Reverse)
                {
                    var temp = firstPsr;
                    firstPsr = lastPsr;
                    lastPsr = temp;
                }
                this.StructurePosition = firstPsr.StructurePosition;
                this.StructureWidth = lastPsr.StructurePosition + lastPsr.StructureWidth - this.StructurePosition;
            }
            else
            {
                // Fallback start: walks psrs in list order and stops at the first PSR whose true
                // position is past the exon's. A PSR at exactly the exon's true position gives its
                // own structure start; otherwise the start is just after the last earlier PSR plus
                // a gap of 10. The result is 0 if the first PSR is already past.
                long jStartPosition = 0;
                for (int i = 0; i < psrs.Count; i++)
                {
                    var psr = psrs[i];
                    if (psr.TruePosition == this.TruePosition)
                    {
                        jStartPosition = psr.StructurePosition;
                        break;
                    }
                    else if (psr.TruePosition > this.TruePosition)
                    {
                        break;
                    }
                    else
                    {
                        jStartPosition = psr.StructurePosition + psr.StructureWidth + 10;
                    }
                }
                // Fallback end works the same way on end positions, where a PSR's end is its true
                // position plus its length. A PSR ending exactly at the exon's end gives its
                // structure end; otherwise the end is just after the last PSR ending earlier plus
                // 10. A start of 100 and an end of 150 give a width of 51.
                long jEndPosition = 0;
                long jStart = this.TruePosition;
                long jEnd = jStart + Position.Length;
                for (int i = 0; i < psrs.Count; i++)
                {
                    var psr = psrs[i];
                    var psrEnd = psr.TruePosition + psr.Position.Length;
                    if (psrEnd == jEnd)
                    {
                        jEndPosition = psr.StructurePosition + psr.StructureWidth;
                        break;
                    }
                    else if (psrEnd > jEnd)
                    {
                        break;
                    }
                    else
                    {
                        jEndPosition = psr.StructurePosition + psr.StructureWidth + 10;
                    }
                }
                this.StructurePosition = jStartPosition;
                this.StructureWidth = jEndPosition - jStartPosition + 1;
            }
        }
    }
}
