/*
 * Chromosome and start/stop coordinates; DASDNA.GetTargetSequences puts "chr" before Chr when it
 * builds each segment query.
 */
namespace TACViewerLibrary.AltSplice.Sequence
{
    public class SegmentPosition
    {
        public string Chr { get; set; }
        public ulong Start { get; set; }
        public ulong Stop { get; set; }

        public SegmentPosition() { }

        public SegmentPosition(string chr, ulong start, ulong stop)
        {
            this.Chr = chr;
            this.Start = start;
            this.Stop = stop;
        }
    }
}
