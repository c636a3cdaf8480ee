/*
 * Holds a transcript cluster's ID, table row index, genomic position, strand and annotation. The
 * full constructor also builds Location from the chromosome, position and strand. The
 * parameterless constructor leaves every property unset, and Location is not rebuilt when other
 * properties change later.
 */
namespace TACViewerLibrary.AltSplice
{
    public class GeneInfo
    {
        public string TCID { get; set; }

        public int TCRowIndex { get; set; }

        public TACLibrary.GenomicPosition Position { get; set; }
        

        public TACLibrary.Strand Strand { get; set; }
        /// <summary>
        /// Any strand other than Forward is shown as "-".
        /// </summary>
        public string StrandString 
        {
            get
            {
                return Strand == TACLibrary.Strand.Forward ? "+" : "-";
            }
        }

        public string Chromosome { get; set; }

        public string GenomeVersion { get; set; }

        public string GeneSymbol { get; set; }

        public string Description { get; set; }

        public string Group { get; set; }

        public string Location {get; set;}

        public GeneInfo(string tcID, int tcRowIndex, TACLibrary.GenomicPosition position, TACLibrary.Strand strand, string chr, string genomeVersion, string geneSymbol, string description, string group)
        {
            TCID = tcID;
            TCRowIndex = tcRowIndex;
            Position = position;
            Strand = strand;
            Chromosome = chr;
            GenomeVersion = genomeVersion;
            GeneSymbol = geneSymbol;
            Description = description;
            Group = group;
            Location = TACLibrary.GenomicPosition.ToFormattedString(Chromosome, Position, Strand);
        }

        public GeneInfo() { }
    }
}
