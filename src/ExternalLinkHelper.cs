/*
 * Opens genome browsers and gene search sites in the default browser and fetches genomic DNA for
 * table rows. HandleTableRowAction maps a context-menu action string to one of the row handlers.
 * Each row handler reads location or gene-symbol columns for the row and then either starts a URL,
 * copies a FASTA-formatted sequence to the clipboard, or shows an error dialog. The lower-level
 * Link* and Get*Sequence methods report failure through a bool and an out error message instead of
 * throwing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;

using TACLibrary;
using TACLibrary.Config;
using TACLibrary.Table;
using TACResources;
using TACResources.Table;
using TACViewerLibrary.Sequence;

namespace TACViewerLibrary
{
    public static class ExternalLinkHelper
    {
        /// <summary>
        /// These strings double as menu labels and as the keys matched in HandleTableRowAction.
        /// </summary>
        public const string SEARCH_NCBI_ENTREZ_ACTION = "Search NCBI Entrez Databases";
        public const string SEARCH_NCBI_GENE_ACTION = "Search NCBI Gene Database";
        public const string SEARCH_ENSEMBL_ACTION = "Search Ensembl Databases";
        public const string VIEW_UCSC_ACTION = "View in UCSC Genome Browser";
        public const string SEARCH_ZENSARO_ACTION = "Search NetAffx";
        public const string COPY_DNA_SEQ_ACTION = "Copy DNA Sequence (5' to 3')";

        /// <summary>
        /// Each URL template takes one argument, the search term, in place of {0}.
        /// </summary>
        public const string SEARCH_NCBI_ENTREZ_URL = "http://www.ncbi.nlm.nih.gov/gquery/?term={0}&amp;SITE=NcbiHome";

        public const string SEARCH_NCBI_GENE_URL = "http://www.ncbi.nlm.nih.gov/gene/?term={0}";

        public const string SEARCH_ENSEMBL_URL = "http://www.ensembl.org/Multi/Search/Results?species=all;idx=;q={0}";

        public const string SEARCH_NETAFFX_URL = "https://www.zensaro.com/LinkServlet?probeset={0}";

        /// <summary>
        /// Checks the chromosome before the genome version, so when both are missing the chromosome
        /// message is returned. A bare chromosome name gets the prefix the browser expects, for
        /// example "7" becomes "chr7", while "Chr7" is kept as is.
        /// </summary>
        public static bool LinkToUCSC(string genomeVersion, string chromosome, GenomicPosition position, out string errorMessage)
        {
            if (string.IsNullOrWhiteSpace(chromosome))
            {
                errorMessage = "Unable to open external link because no chromosome information found.";
                return false;
            }

            if (string.IsNullOrWhiteSpace(genomeVersion))
            {
                errorMessage = "Unable to open external link because no genome version information found.";
                return false;
            }

            if (!chromosome.StartsWith("chr", StringComparison.OrdinalIgnoreCase))
            {
                chromosome = "chr" + chromosome;
            }

            System.Diagnostics.Process.Start(
                String.Format("http://genome.ucsc.edu/cgi-bin/hgTracks?db={0}&position={1}:{2}-{3}",
                genomeVersion, chromosome, position.Start, position.End)
                ); // No need to dispose here

            errorMessage = null;
            return true;
        }

        /// <summary>
        /// Does the opposite of LinkToUCSC: a leading "chr" is removed, so "chr7" becomes "7". A
        /// value that is only "chr" is left unchanged because the length must exceed 3.
        /// </summary>
        public static bool LinkToEnsembl(string genomeVersion, string chromosome, GenomicPosition position, out string errorMessage)
        {
            if (chromosome != null && chromosome.Length > 3 && chromosome.StartsWith("chr", StringComparison.OrdinalIgnoreCase))
            {
                chromosome = chromosome.Substring(3, chromosome.Length - 3);
            }

            if (string.IsNullOrWhiteSpace(chromosome))
            {
                errorMessage = "Unable to open external link because no chromosome information found.";
                return false;
            }

            if (string.IsNullOrWhiteSpace(genomeVersion))
            {
                errorMessage = "Unable to open external link because no genome version information found.";
                return false;
            }

            // The genome version is translated into the organism name used in the URL path; an
            // empty result means the organism cannot be linked.
            string ensemblOrganism = OrganismMappings.Instance.GetOrganismName(genomeVersion, true);
            if (string.IsNullOrEmpty(ensemblOrganism))
            {
                errorMessage = "Unable to link to Ensembl because this organism is not supported.";
                return false;
            }

            System.Diagnostics.Process.Start(
                string.Format("http://www.ensembl.org/{0}/Location/View?r={1}:{2}-{3}",
                ensemblOrganism, chromosome, position.Start, position.End)
                ); // No need to dispose here

            errorMessage = null;
            return true;
        }

        /// <summary>
        /// Links by transcript ID instead of by location, and skips the null checks done by the
        /// other overload.
        /// </summary>
        public static bool LinkToEnsembl(string genomeVersion, string ensemblTranscriptID, out string errorMessage)
        {
            string ensemblOrganism = OrganismMappings.Instance.GetOrganismName(genomeVersion, true);
            if (string.IsNullOrEmpty(ensemblOrganism))
            {
                errorMessage = "Unable to link to Ensembl because this organism is not supported.";
                return false;
            }

            // Everything from the first '.' on is dropped, so "ABC123.4" becomes "ABC123".
            if (ensemblTranscriptID.Contains('.'))
            {
                ensemblTranscriptID = ensemblTranscriptID.Substring(0, ensemblTranscriptID.IndexOf('.'));
            }

            System.Diagnostics.Process.Start(
                string.Format("http://www.ensembl.org/{0}/Transcript/Summary?t={1}",
                ensemblOrganism, ensemblTranscriptID)
                ); // No need to dispose here

            errorMessage = null;
            return true;
        }

        /// <summary>
        /// Always reports success; Process.Start is called without any checks on refSeqID.
        /// </summary>
        public static bool LinkToNcbi(string refSeqID, out string errorMessage)
        {
            System.Diagnostics.Process.Start(
                String.Format("http://www.ncbi.nlm.nih.gov/gquery/?term={0}&SITE=NcbiHome", refSeqID)
                ); // No need to dispose here

            errorMessage = null;
            return true;
        }

        /// <summary>
        /// Any exception from the fetch is caught and returned as the error message, so callers
        /// only need to test the bool.
        /// </summary>
        public static bool GetSequence(
            string chromosome, string genomeVersion, Strand strand, long start, long stop,
            WebClient webClient, out string sequence, out string errorMessage)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(chromosome))
                {
                    sequence = null;
                    errorMessage = "Unable to get sequence information because no chromosome information found.";
                    return false;
                }

                if (string.IsNullOrWhiteSpace(genomeVersion))
                {
                    sequence = null;
                    errorMessage = "Unable to get sequence information because no genome version information found.";
                    return false;
                }

                var list = new List<SegmentPosition>();

                string targetChromosome = chromosome;
                // The prefix is removed whatever the length, so "chr7" is sent as "7".
                if (targetChromosome.StartsWith("chr", StringComparison.OrdinalIgnoreCase))
                {
                    targetChromosome = targetChromosome.Substring(3);
                }

                var position = new SegmentPosition(targetChromosome, (ulong)start, (ulong)stop);
                list.Add(position);

                var sequences = DASDNA.GetTargetSequences(genomeVersion, list, webClient);
                var strSequences = new List<string>(sequences.Length);
                // Each returned sequence becomes one output line, joined with newlines below.
                for (int i = 0; i < sequences.Length; i++)
                {
                    string str1a = DASDNA.GetDNASequence(sequences[i]).ToUpper();
                    // Builds the reverse complement. The placeholders '!' and '@' are needed
                    // because a direct swap such as A to T followed by T to A would turn both
                    // bases into A. Example: "ACCT" reversed is "TCCA"; after the swaps it becomes
                    // "AGGT".
                    if (strand == Strand.Negative)
                    {
                        str1a = new String(str1a.Reverse().ToArray());
                        str1a = str1a.Replace('C', '!');
                        str1a = str1a.Replace('A', '@');
                        str1a = str1a.Replace('G', 'C');
                        str1a = str1a.Replace('T', 'A');
                        str1a = str1a.Replace('@', 'T');
                        str1a = str1a.Replace('!', 'G');
                    }
                    strSequences.Add(str1a);
                }

                sequence = string.Join(Environment.NewLine, strSequences);
                errorMessage = null;
                return true;
            }
            catch (Exception ex)
            {
                sequence = null;
                errorMessage = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// Reuses GetSequence and, on success only, replaces T with U, so the strand handling is
        /// the same for both methods.
        /// </summary>
        public static bool GetmRNASequence(
            string chromosome, string genomeVersion, Strand strand, long start, long stop,
            WebClient webClient, out string sequence, out string errorMessage)
        {
            if (GetSequence(chromosome, genomeVersion, strand, start, stop, webClient, out sequence, out errorMessage))
            {
                sequence = sequence.Replace('T', 'U');
                return true;
            }
            return false;
        }

        /// <summary>
        /// Output is a header line, then the sequence on the next line. For example, id "P1" with
        /// gene "G1" and a mapped organism gives "&gt;P1 [organism=...] G1 5'-3'". The organism and
        /// gene parts are left out when they are blank or cannot be mapped.
        /// </summary>
        public static string FormatFASTAString(string id, string sequence, string genomeVersion, string geneSymbol)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(">" + id);
            if (!string.IsNullOrWhiteSpace(genomeVersion))
            {
                string organism = OrganismMappings.Instance.GetOrganismName(genomeVersion, true);
                if (!string.IsNullOrEmpty(organism))
                {
                    sb.Append(string.Format(" [organism={0}]", organism));
                }
            }
            if (!string.IsNullOrWhiteSpace(geneSymbol))
            {
                sb.Append(" " + geneSymbol);
            }
            sb.Append(" 5'-3'");
            sb.AppendLine();
            sb.Append(sequence);
            return sb.ToString();
        }

        /// <summary>
        /// Returns false only for an action string it does not recognise, so the caller can handle
        /// it. A recognised action returns true even if its handler ended by showing an error
        /// dialog.
        /// </summary>
        public static bool HandleTableRowAction(RowVM row, string actionString, ITableAccessor table, string genomeVersion)
        {
            switch (actionString)
            {
                case SEARCH_NCBI_ENTREZ_ACTION:
                    {
                        ExternalLinkHelper.SearchExternalWebsite(table, row, ExternalLinkHelper.SEARCH_NCBI_ENTREZ_URL);
                    }
                    break;
                case SEARCH_NCBI_GENE_ACTION:
                    {
                        ExternalLinkHelper.SearchExternalWebsite(table, row, ExternalLinkHelper.SEARCH_NCBI_GENE_URL);
                    }
                    break;
                case SEARCH_ENSEMBL_ACTION:
                    {
                        ExternalLinkHelper.SearchExternalWebsite(table, row, ExternalLinkHelper.SEARCH_ENSEMBL_URL);
                    }
                    break;
                case VIEW_UCSC_ACTION:
                    {
                        ExternalLinkHelper.ViewInUCSCBrowser(table, row, genomeVersion);
                    }
                    break;
                case SEARCH_ZENSARO_ACTION:
                    {
                        // Unlike the other search actions, this one uses the row ID rather than
                        // the gene symbol, and no columns are read.
                        System.Diagnostics.Process.Start(String.Format(ExternalLinkHelper.SEARCH_NETAFFX_URL, row.ID));
                    }
                    break;
                case COPY_DNA_SEQ_ACTION:
                    {
                        ExternalLinkHelper.CopyDNASequence(table, row, genomeVersion);
                    }
                    break;
                default:
                    {
                        return false;
                    }
            }
            return true;
        }

        public static void CopyDNASequence(ITableAccessor table, RowVM row, string genomeVersion)
        {
            if (table == null || row == null)
            {
                return;
            }

            // This default message is shown unless a later step replaces it with a more specific
            // one.
            string errorMessage = string.Format(
                "Unable to retrieve sequence information because no genomic location information is found for {0}.",
                row.ID
                );

            var columnChr = table.TryGetColumn<string>(new ColumnIdentifier("Chromosome"));
            var columnStart = table.TryGetColumn<long>(new ColumnIdentifier("Start"));
            var columnStop = table.TryGetColumn<long>(new ColumnIdentifier("Stop"));
            var columnStrand = table.TryGetColumn<string>(new ColumnIdentifier("Strand"));
            string chromosome;
            long start, stop;
            string strand;
            WebClient webClient;
            try
            {
                // A failure to get a web client replaces the default message with the exception
                // text and skips the fetch.
                webClient = ConfigService.Instance.GetWebClient();
            }
            catch (Exception e)
            {
                errorMessage = e.Message;
                webClient = null;
            }
            // The && chain stops at the first missing column, missing value or reversed range
            // (start > stop), leaving the current error message for the dialog.
            if (webClient != null && columnChr != null && columnStart != null && columnStop != null && columnStrand != null
                &&
                columnChr.TryGetValue(row.RowIndex, out chromosome)
                &&
                columnStart.TryGetValue(row.RowIndex, out start)
                &&
                columnStop.TryGetValue(row.RowIndex, out stop)
                &&
                start <= stop
                &&
                columnStrand.TryGetValue(row.RowIndex, out strand)
                )
            {
                // A strand other than "+" or "-" falls through to the dialog with the default
                // message.
                if (strand == "+" || strand == "-")
                {
                    string sequence;
                    // On failure, GetSequence fills errorMessage through its out argument, so the
                    // dialog shows the fetch error.
                    if (ExternalLinkHelper.GetSequence(
                        chromosome, genomeVersion, strand == "+" ? Strand.Positive : Strand.Negative,
                        start, stop, webClient, out sequence, out errorMessage))
                    {
                        var columnGeneSymbol = table.TryGetColumn<string>(new ColumnIdentifier("GeneSymbol"));
                        // The gene symbol is optional; without the column, the FASTA header simply
                        // leaves it out.
                        string geneSymbol = columnGeneSymbol == null ? null : columnGeneSymbol.GetValue(row.RowIndex);
                        TACResources.ResourceUtils.SetClipboardText(
                            ExternalLinkHelper.FormatFASTAString(row.ID, sequence, genomeVersion, geneSymbol), true
                            );
                        return;
                    }
                }
            }
            DialogService.Instance.ShowMessage(errorMessage);
        }

        public static void ViewInUCSCBrowser(ITableAccessor table, RowVM row, string genomeVersion)
        {
            if (table == null || row == null)
            {
                return;
            }

            string errorMessage = string.Format(
                "Unable to link to UCSC. The genomic location information is not available for {0}.",
                row.ID
                );

            var columnChr = table.TryGetColumn<string>(new ColumnIdentifier("Chromosome"));
            var columnStart = table.TryGetColumn<long>(new ColumnIdentifier("Start"));
            var columnStop = table.TryGetColumn<long>(new ColumnIdentifier("Stop"));
            string chromosome;
            long start, stop;
            // LinkToUCSC is the last link in the chain, so its own error message, when it fails,
            // replaces the default one.
            if (columnChr != null && columnStart != null && columnStop != null
                &&
                columnChr.TryGetValue(row.RowIndex, out chromosome)
                &&
                columnStart.TryGetValue(row.RowIndex, out start)
                &&
                columnStop.TryGetValue(row.RowIndex, out stop)
                &&
                start <= stop
                &&
                ExternalLinkHelper.LinkToUCSC(genomeVersion, chromosome, new GenomicPosition(start, stop), out errorMessage)
                )
            {
                return;
            }

            DialogService.Instance.ShowMessage(errorMessage);
        }

        /// <summary>
        /// Silently does nothing when any argument is null, unlike the failure path below, which
        /// shows a dialog.
        /// </summary>
        public static void SearchExternalWebsite(ITableAccessor tableAccessor, RowVM row, string url)
        {
            if (tableAccessor == null || row == null || url == null)
            {
                return;
            }

            var columnGeneSymbol = tableAccessor.TryGetColumn<string>(new ColumnIdentifier("GeneSymbol"));
            string geneSymbol;

            if (columnGeneSymbol != null && columnGeneSymbol.TryGetValue(row.RowIndex, out geneSymbol) && !string.IsNullOrWhiteSpace(geneSymbol))
            {
                // Only the first ';'-separated symbol is searched, trimmed, so "ABC1; ABC2"
                // searches "ABC1".
                var subURL = geneSymbol.Split(';');
                if (subURL.Length != 0)
                {
                    System.Diagnostics.Process.Start(String.Format(url, subURL[0].Trim()));
                    return;
                }
            }
            string message = string.Format(
                "The required gene symbol for linking to the web site is not available for {0}.",
                row.ID
                );

            DialogService.Instance.ShowMessage(message);
        }
    }
}
