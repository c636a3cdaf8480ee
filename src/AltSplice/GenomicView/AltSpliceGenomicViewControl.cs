using System.Windows;
using System.Windows.Controls;
using TACLibrary;

namespace TACViewerLibrary.AltSplice.GenomicView
{
    /// <summary>
    /// Command to use for copy to clipboard when the user right clicks on a transcript
    /// </summary>
    public enum TranscriptCommand { CopyID, LinkToEnsembl, LinkToNcbi };

    /// <summary>
    /// Options for the display of each transcript
    /// </summary>
    public enum TranscriptDisplayMode { Ixmelor, Ensembl, RefSeq, Other };
}
