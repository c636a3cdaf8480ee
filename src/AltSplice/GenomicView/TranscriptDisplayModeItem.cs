/*
 * Wraps a TranscriptDisplayMode value with a display name for list controls; DisplayName maps each
 * of the four handled modes to fixed text and throws for any other value.
 */
using System;
using TACLibrary;

namespace TACViewerLibrary.AltSplice.GenomicView
{
    public class TranscriptDisplayModeItem
    {
        /// <summary>
        /// Computed on each read, so an unhandled Mode fails only when the name is read, not at
        /// construction.
        /// </summary>
        public string DisplayName
        {
            get
            {
                switch (this.Mode)
                {
                    case TranscriptDisplayMode.Ixmelor:
                        return "Ixmelor Transcript Isoforms";
                    case TranscriptDisplayMode.Ensembl:
                        return "Ensembl Transcripts";
                    case TranscriptDisplayMode.RefSeq:
                        return "RefSeq Genes";
                    case TranscriptDisplayMode.Other:
                        return "Other";
                    default:
                        throw new Exception("Unsupported TranscriptDisplayMode: " + this.Mode.ToString());
                }

            }
        }

        public TranscriptDisplayMode Mode { get; private set; }

        public TranscriptDisplayModeItem(TranscriptDisplayMode mode)
        {
            this.Mode = mode;
        }
    }
}
