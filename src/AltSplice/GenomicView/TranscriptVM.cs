/*
 * Builds the view model for one transcript. The constructor groups the transcript's public
 * identifiers by source and creates or reuses an ExonVM for each exon, with positions relative to
 * the PSR cluster. Exons are keyed by exon ID in a dictionary shared across transcripts, so an
 * exon seen again is not rebuilt. ID, HasID and the context-menu command follow the display mode
 * held in a shared ViewProperty, and a mode change re-announces ID and HasID. OnDispose detaches
 * from that property.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using TACLibrary;
using TACResources;

namespace TACViewerLibrary.AltSplice.GenomicView
{
    public class TranscriptVM : TACResources.ViewModels.DisposableVM
    {
        private ViewProperty<TranscriptDisplayMode> _transcriptDisplayMode;
        /// <summary>
        /// Public IDs grouped by display mode, in source order; a mode has a key only if at least
        /// one ID of that source exists, which is what CheckID tests.
        /// </summary>
        private Dictionary<TranscriptDisplayMode, List<string>> _publicIDs;

        public List<ExonVM> Exons
        {
            get { return _exons; }
        }

        public Transcript Transcript { get; private set; }

        /// <summary>
        /// For a public source with no identifiers, returns an empty string. The Ixmelor mode
        /// always returns the transcript's own ID.
        /// </summary>
        public string ID
        {
            get
            {
                switch (_transcriptDisplayMode.Property)
                {
                    case TranscriptDisplayMode.Ixmelor:
                        return this.Transcript.ID;
                    // Several IDs of one source come back joined, e.g. "A, B".
                    case TranscriptDisplayMode.Ensembl:
                        List<string> ensemblIds;
                        if (!_publicIDs.TryGetValue(TranscriptDisplayMode.Ensembl, out ensemblIds))
                        {
                            ensemblIds = null;
                        }

                        return getIDString(ensemblIds);
                    case TranscriptDisplayMode.RefSeq:
                        List<string> refseqIds;
                        if (!_publicIDs.TryGetValue(TranscriptDisplayMode.RefSeq, out refseqIds))
                        {
                            refseqIds = null;
                        }

                        return getIDString(refseqIds);
                    case TranscriptDisplayMode.Other:
                        List<string> otherIds;
                        if (!_publicIDs.TryGetValue(TranscriptDisplayMode.Other, out otherIds))
                        {
                            otherIds = null;
                        }

                        return getIDString(otherIds);
                    default:
                        throw new Exception("Unsupported TranscriptDisplayMode: " + _transcriptDisplayMode.Property.ToString());
                }
            }
        }

        /// <summary>
        /// The transcript's own ID first, then every public ID in stored order regardless of
        /// source, one per line.
        /// </summary>
        public string AllIDs
        {
            get
            {
                var ls = new List<string>();
                ls.Add(Transcript.ID);
                ls.AddRange(Transcript.PublicIDs.Select(p => p.ID));
                return string.Join("\n", ls);
            }
        }

        /// <summary>
        /// Ixmelor always counts as having an ID; other modes count only if the constructor filed
        /// at least one ID under them. HasID calls this with the current mode, and
        /// TranscriptViewModelConverter calls it with a mode parameter.
        /// </summary>
        public bool CheckID(TranscriptDisplayMode mode)
        {
            return (mode == TranscriptDisplayMode.Ixmelor) || _publicIDs.ContainsKey(mode);
        }

        public bool HasID { get { return CheckID(_transcriptDisplayMode.Property); } }

        /// <summary>
        /// Joins by prefixing each ID with ", " and then dropping the first two characters; e.g.
        /// [X, Y] builds ", X, Y" and returns "X, Y". A null or empty list gives an empty string.
        /// </summary>
        private static string getIDString(List<string> ids)
        {
            if (ids == null)
            {
                return String.Empty;
            }

            var result = String.Empty;
            foreach (var id in ids)
            {
                result += ", " + id;
            }
            return (result.Length > 0) ? result.Substring(2) : String.Empty;
        }

        /// <summary>
        /// fullExonCollection is both read and written: an exon ID already present reuses that
        /// ExonVM as is, with the positions computed by the call that created it.
        /// </summary>
        public TranscriptVM(Transcript transcript, PsrClusterVM psrClusterVM,
            List<GenomicPosition> truncatedRegions,
            ViewProperty<TranscriptDisplayMode> transcriptDisplayMode,
            Dictionary<string, ExonVM> fullExonCollection)
        {
            this._genomeVersion = psrClusterVM.GeneInfo.GenomeVersion;
            this.Transcript = transcript;
            _transcriptDisplayMode = transcriptDisplayMode;
            _transcriptDisplayMode.PropertyChanged += TranscriptDisplayMode_PropertyChanged;

            _publicIDs = new Dictionary<TranscriptDisplayMode, List<string>>(transcript.PublicIDs.Count);
            foreach (var pubID in transcript.PublicIDs)
            {
                // Ensembl and RefSeq sources get their own modes; every other source is filed
                // under Other.
                switch (pubID.Source)
                {
                    case TranscriptSource.Ensembl:
                        List<string> ensemblIDs;
                        if (!_publicIDs.TryGetValue(TranscriptDisplayMode.Ensembl, out ensemblIDs))
                        {
                            ensemblIDs = new List<string>();
                            _publicIDs.Add(TranscriptDisplayMode.Ensembl, ensemblIDs);
                        }
                        ensemblIDs.Add(pubID.ID);
                        break;
                    case TranscriptSource.RefSeq:
                        List<string> refseqIDs;
                        if (!_publicIDs.TryGetValue(TranscriptDisplayMode.RefSeq, out refseqIDs))
                        {
                            refseqIDs = new List<string>();
                            _publicIDs.Add(TranscriptDisplayMode.RefSeq, refseqIDs);
                        }
                        refseqIDs.Add(pubID.ID);
                        break;
                    default:
                        List<string> otherIDs;
                        if (!_publicIDs.TryGetValue(TranscriptDisplayMode.Other, out otherIDs))
                        {
                            otherIDs = new List<string>();
                            _publicIDs.Add(TranscriptDisplayMode.Other, otherIDs);
                        }
                        otherIDs.Add(pubID.ID);
                        break;
                }
            }

            // Cluster span in bases, both ends included, minus End - Start of each truncated
            // region. For example, a cluster from 1,000 to 1,999 (1,000 bases) with one region
            // from 1,200 to 1,500 leaves 700.
            long transcriptLength = psrClusterVM.Position.End - psrClusterVM.Position.Start + 1;
            foreach (var truncatedRegion in truncatedRegions)
            {
                transcriptLength -= truncatedRegion.End - truncatedRegion.Start;
            }

            // PSRs of type NotExpressed are left out of the list handed to each new ExonVM.
            var validTranscriptPsrs = psrClusterVM.Psrs.Where(p =>
                    (p.Type != PsrType.NotExpressed)).ToList();

            foreach (var exon in transcript.Exons)
            {
                ExonVM exonVM;
                if (!fullExonCollection.TryGetValue(exon.ID, out exonVM))
                {
                    // The exon start minus the width of every truncated region ending before it,
                    // then made relative to the cluster start. With the numbers above, an exon
                    // starting at 1,600 gives 1,600 - 300 - 1,000 = 300.
                    long truncatedPosition = exon.Position.Start;
                    foreach (var truncatedRegion in truncatedRegions)
                    {
                        if (exon.Position.Start > truncatedRegion.End)
                        {
                            truncatedPosition -= truncatedRegion.End - truncatedRegion.Start;
                        }
                    }

                    truncatedPosition -= psrClusterVM.Position.Start;

                    long truePosition;
                    // On the negative strand both positions are measured from the cluster's end.
                    // For example, with the cluster above and an exon from 1,600 to 1,699,
                    // truePosition = -(1,699 - 1,999) = 300 and the truncated value = -(300 + 99 -
                    // 700) - 1 = 300.
                    if (psrClusterVM.Strand == Strand.Negative)
                    {
                        truePosition = -(exon.Position.End - psrClusterVM.Position.End);
                        truncatedPosition = -(truncatedPosition + (exon.Position.End - exon.Position.Start) - transcriptLength) - 1;
                    }
                    else
                    {
                        truePosition = exon.Position.Start - psrClusterVM.Position.Start;
                    }

                    exonVM = new ExonVM(exon, truePosition, truncatedPosition,
                        validTranscriptPsrs, psrClusterVM.Strand);

                    // Stored at once so later transcripts sharing this exon ID reuse this ExonVM.
                    fullExonCollection[exon.ID] = exonVM;

                }

                _exons.Add(exonVM);
            }

            if (psrClusterVM.Strand == Strand.Negative)
            {
                _exons.Reverse();
            }

            ContextMenuCommand = new GenericCommand<TranscriptCommand>(OnExecuteContextMenuCommand, null);
        }

        private List<ExonVM> _exons = new List<ExonVM>();
        private double _score;
        private readonly string _genomeVersion;
        private bool _isSelected;

        /// <summary>
        /// CopyID copies the current ID, or an empty string when the current mode has none. Each
        /// link command uses only the first ID of its source and does nothing when that source has
        /// no IDs. A message is shown only when the helper reports failure.
        /// </summary>
        private void OnExecuteContextMenuCommand(TranscriptCommand command)
        {
            switch (command)
            {
                case TranscriptCommand.CopyID:
                    ResourceUtils.SetClipboardText(HasID ? ID : "", true);
                    break;
                case TranscriptCommand.LinkToEnsembl:
                    List<string> ensemblChromsomeIds;
                    string ensemblMessage;
                    if (_publicIDs.TryGetValue(TranscriptDisplayMode.Ensembl, out ensemblChromsomeIds) && (ensemblChromsomeIds.Count > 0)
                        && !ExternalLinkHelper.LinkToEnsembl(_genomeVersion, ensemblChromsomeIds[0], out ensemblMessage))
                    {
                        DialogService.Instance.ShowMessage(ensemblMessage, null, DialogButton.OK);
                    }
                    break;
                case TranscriptCommand.LinkToNcbi:
                    List<string> refseqChromsomeIds;
                    string ncbiMessage;
                    if (_publicIDs.TryGetValue(TranscriptDisplayMode.RefSeq, out refseqChromsomeIds) && (refseqChromsomeIds.Count > 0)
                        && !ExternalLinkHelper.LinkToNcbi(refseqChromsomeIds[0], out ncbiMessage))
                    {
                        DialogService.Instance.ShowMessage(ncbiMessage, null, DialogButton.OK);
                    }

                    break;
            }
        }

        /// <summary>
        /// ID and HasID both depend on the shared display mode, so both are re-announced when it
        /// changes.
        /// </summary>
        private void TranscriptDisplayMode_PropertyChanged()
        {
            OnPropertyChanged("ID");
            OnPropertyChanged("HasID");
        }

        public ICommand ContextMenuCommand { get; private set; }

        /// <summary>
        /// Raises PropertyChanged only when the value actually changes; IsSelected follows the same
        /// pattern.
        /// </summary>
        public double Score
        {
            get { return _score; }
            set
            {
                if (_score == value)
                {
                    return;
                }

                _score = value;
                OnPropertyChanged("Score");
            }
        }

        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                if (_isSelected == value)
                {
                    return;
                }

                _isSelected = value;
                OnPropertyChanged("IsSelected");
            }
        }

        /// <summary>
        /// Detaches from the shared ViewProperty and clears the field; the null check turns a
        /// repeated call into a no-op for this step.
        /// </summary>
        protected override void OnDispose()
        {
            base.OnDispose();

            if (_transcriptDisplayMode != null)
            {
                _transcriptDisplayMode.PropertyChanged -= TranscriptDisplayMode_PropertyChanged;
                _transcriptDisplayMode = null;
            }
        }
    }
}
