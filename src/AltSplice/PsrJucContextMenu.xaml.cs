using System.Windows.Controls;


using TACLibrary;
using TACResources;
using TACLibrary.Config;

namespace TACViewerLibrary.AltSplice
{
    /// <summary>
    /// Interaction logic for psrjuccontextmenu.xaml
    /// </summary>
    public partial class PsrJucContextMenu : ContextMenu
    {
        /// <summary>
        /// The probesetVM to respond for the context menu
        /// </summary>
        private readonly ProbesetVM _pvm;
        /// <summary>
        /// The probeset cluster view model
        /// </summary>
        private readonly PsrClusterVM _pc;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="pvm">Response for this probeset vm</param>
        /// <param name="pc">The probeset cluster view model</param>
        public PsrJucContextMenu(ProbesetVM pvm, PsrClusterVM pc)
        {
            InitializeComponent();
            _pvm = pvm;
            _pc = pc;

            // With no probeset or no cluster, every item is hidden, which leaves an empty menu.
            if (_pc == null || _pvm == null)
            {
                _copyIDMenu.Visibility = System.Windows.Visibility.Collapsed;
                _copyPositionMenu.Visibility = System.Windows.Visibility.Collapsed;
                _copySequenceMenu.Visibility = System.Windows.Visibility.Collapsed;
                _linkToUCSCMenu.Visibility = System.Windows.Visibility.Collapsed;
                _linkToENSEMBL.Visibility = System.Windows.Visibility.Collapsed;
            }
            // Position, sequence and browser links exist only for PSRs, so junctions and null keep
            // only "Copy ID".
            if (!(_pvm is PsrVM))
            {
                _copyPositionMenu.Visibility = System.Windows.Visibility.Collapsed;
                _copySequenceMenu.Visibility = System.Windows.Visibility.Collapsed;
                _linkToUCSCMenu.Visibility = System.Windows.Visibility.Collapsed;
                _linkToENSEMBL.Visibility = System.Windows.Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Event handling when "Copy ID" is clicked
        /// </summary>
        /// <param name="sender">event sender</param>
        /// <param name="e">event args</param>
        void Copy_ID_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            if (_pvm != null)
                ResourceUtils.SetClipboardText(_pvm.ID, true);
        }

        /// <summary>
        /// Event handling when "Copy Position" is clicked
        /// </summary>
        /// <param name="sender">event sender</param>
        /// <param name="e">event args</param>
        void Copy_Position_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // The handlers repeat the type and null checks even though the items are hidden, so an
            // invocation by another route stays harmless.
            if (_pvm != null && _pvm is PsrVM && _pc != null)
            {
                var psrvm = (PsrVM)_pvm;
                ResourceUtils.SetClipboardText(GenomicPosition.ToFormattedString(_pc.GeneInfo.Chromosome, psrvm.Position, _pc.Strand), true);
            }
        }

        /// <summary>
        /// Event handling when "Copy Sequence" is clicked
        /// </summary>
        /// <param name="sender">event sender</param>
        /// <param name="e">event args</param>
        void Copy_Sequence_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            if(_pvm != null && _pvm is PsrVM && _pc != null)
            {
                var psrvm = (PsrVM)_pvm;
                _pc.CopySequence(psrvm.ID, psrvm.Position);
            }
        }

        /// <summary>
        /// Event handling when "Link to UCSC" is clicked
        /// </summary>
        /// <param name="sender">event sender</param>
        /// <param name="e">event args</param>
        void Link_To_UCSC_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            if (_pvm != null && _pvm is PsrVM && _pc != null)
            {
                _pc.LinkToUCSC(((PsrVM)_pvm).Position);
            }

        }

        /// <summary>
        /// Event handling when "Link to ENSEMBL" is clicked
        /// </summary>
        /// <param name="sender">event sender</param>
        /// <param name="e">event args</param>
        void Link_To_ENSEMBL_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            if(_pvm != null && _pvm is PsrVM && _pc != null)
            {
                _pc.LinkToEnsembl(((PsrVM)_pvm).Position);
            }
        }
    }
}
