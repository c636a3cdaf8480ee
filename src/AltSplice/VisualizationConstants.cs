using System.Windows;
using System.Windows.Media;

namespace TACViewerLibrary.AltSplice
{
    /// <summary>
    /// Constants used in rendering for Gene RNA Structures
    /// Used in PsrCluster and GeneView view models and renderer
    /// </summary>
    public class VisualizationConstants
    {
        //line thickness used in rendering
        public const double LINE_THICKNESS = 1.0;
        /// <summary>
        /// Half of LINE_THICKNESS, used to centre 1-unit lines on pixel boundaries.
        /// </summary>
        public const double LINE_THICKNESS_HALF = 0.5;

        public static Color NoDataOrNotExpressedColor = Colors.LightGray;
        /// <summary>
        /// The static fields below reference constants declared later in the class; these are
        /// compile-time consts, so declaration order does not matter.
        /// </summary>
        public static readonly Thickness Genomic_Track_Margin = new Thickness(Genomic_Track_LeftMargin, 0, Genomic_Track_RightMargin, 0);
        public static readonly Thickness Genomic_PSR_Track_Margin = new Thickness(Genomic_Track_LeftMargin, 5, Genomic_Track_RightMargin, 5);
        public static readonly Thickness Genomic_Transcript_Margin = new Thickness(Genomic_Track_LeftMargin, 0, 100, 0);

        /// <summary>
        /// Vertical space between the PSR and Heterologous Region
        /// </summary>
        public const double Vertical_Space_Between_Psr_and_Juc = 10;

        /// <summary>
        /// height of a single block in all strand view
        /// </summary>
        public const double JucBlockHeight = 9;

        /// <summary>
        /// height of a single block in all strand view
        /// </summary>
        public const double ExonBlockHeight = 13;

        /// <summary>
        /// height of a single block in all strand view
        /// </summary>
        public const double BlockHeight = 11;

        /// <summary>
        /// distance between each psr
        /// </summary>
        public const int Distanace_Between_Psrs = 20;

        /// <summary>
        /// all psrs are rendered to have this width
        /// </summary>
        public const int IdealPsrWidth = 100;

        /// <summary>
        /// the width for all intronic psrs
        /// </summary>
        public const int IdealSpacerWidth = 20;

        /// <summary>
        /// fixed ideal width for junction
        /// </summary>
        public const double JunctionWidth_TrueDistance = 12;

        /// <summary>
        /// One third of the ideal PSR width, about 33.33.
        /// </summary>
        public const double JunctionWidth = IdealPsrWidth / 3.0;

        /// <summary>
        /// the amount of cut for the left and right triangle.
        /// </summary>
        public const double JunctionLineCut = 10;
        public const double JunctionYShiftAmount = 3;

        public const double HighlightThickness = 2;
        public const double HighlightSpacing = 3;
        public const double IsSignficantThickness = 3;

        /// <summary>
        /// used by genomic view
        /// </summary>
        public const double GenomicScale_Spacing = 100;

        public const double FontSize = 10;
        public const double Isoform_ID_Width = 85;
        public const double Genomic_Track_LeftMargin = 89;
        public const double Genomic_Track_RightMargin = 25;

        /// <summary>
        /// These three are compile-time switches for rendering quality that control all genomic
        /// drawing.
        /// </summary>
        public const bool SnapToDevicePixels = false;
        public const EdgeMode RenderOptions = EdgeMode.Unspecified;
        public const bool UseFormattedText = true;

        // original design was loading probeset 50 every 0.15 sec, so in 1 sec, 3000 samples. But this can cause back to back rendering
        public const int LOW_QUALITY_SAMPLE_THRESHOLD = 300;
        /// <summary>
        /// Sample counts at or above this value may raise a warning before samples are shown.
        /// </summary>
        public const int WARN_SHOW_SAMPLE_COUNT = 500;
        public const int HIGH_QUALITY_SAMPLE_THRESHOLD = 30;
    }
}
