/*
 * Context menu for one exon shown against its cluster. The constructor stores the cluster and exon
 * view models, and each click handler acts only when both are set. "Copy position" formats the
 * cluster's chromosome and strand with the exon position and puts that text on the clipboard. The
 * two link items and "copy sequence" hand the exon's position, and for the sequence also its ID,
 * to the cluster's own methods.
 */
using TACLibrary;
using TACResources;
using System.Windows;
using System.Windows.Controls;

namespace TACViewerLibrary.AltSplice.GenomicView
{
    public partial class ExonContextMenu : ContextMenu
    {
        private readonly PsrClusterVM _pc;

        private readonly ExonVM _ex;

        /// <summary>
        /// Either argument may be null; the handlers then do nothing, because they check both
        /// fields rather than the constructor rejecting null.
        /// </summary>
        public ExonContextMenu(PsrClusterVM pc, ExonVM ex)
        {
            InitializeComponent();

            _pc = pc;
            _ex = ex;
        }

        private void Copy_Position_Click(object sender, RoutedEventArgs e)
        {
            // Both _pc and _ex are checked here before use.
            if (_pc != null && _ex != null)
            {
                string text = GenomicPosition.ToFormattedString(_pc.GeneInfo.Chromosome, _ex.Position, _pc.Strand);
                ResourceUtils.SetClipboardText(text, true);
            }
        }

        private void Link_To_UCSC_Click(object sender, RoutedEventArgs e)
        {
            if (_pc != null && _ex != null)
            {
                _pc.LinkToUCSC(_ex.Position);
            }
        }

        private void Link_To_ENSEMBL_Click(object sender, RoutedEventArgs e)
        {
            if (_pc != null && _ex != null)
            {
                _pc.LinkToEnsembl(_ex.Position);
            }
        }

        private void Copy_Sequence_Click(object sender, RoutedEventArgs e)
        {
            if (_pc != null && _ex != null)
            {
                // Sequence copying needs the exon ID as well as its position, unlike the two link
                // items, which pass the position alone.
                _pc.CopySequence(_ex.ID, _ex.Position);
            }
        }
    }
}
