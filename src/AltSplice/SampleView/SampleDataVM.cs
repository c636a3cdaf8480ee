/*
 * Pairs one sample track with one PSR; Reload creates one per track and PSR, and GetItemInfo reads
 * signals through it.
 */
namespace TACViewerLibrary.AltSplice.SampleView
{
    public class SampleDataVM
    {
        public SampleTrackVM SampleTrack { get; private set; }
        public PsrVM PSR { get; private set; }

        public SampleDataVM(SampleTrackVM sampleTrack, PsrVM psr)
        {
            SampleTrack = sampleTrack;
            PSR = psr;
        }
    }
}
