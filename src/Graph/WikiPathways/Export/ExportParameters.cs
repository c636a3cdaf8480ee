/*
 * Carries the export choices (which parts to include, whether the pathway is zoomed, and the image
 * DPI) from the editor's view model to the exporters; ImageParameters is created in the
 * constructor.
 */
namespace TACViewerLibrary.Graph.WikiPathways.Export
{
    public class ExportParameters
    {
        public ExportParameters()
        {
            ImageParameters = new ImageExportParameters();
        }
        
        public bool ExportPathway { get; set; }

        public bool ExportHistogram { get; set; }

        public bool ExportPathwayZoomed { get; set; }

        public ImageExportParameters ImageParameters { get; private set; }

        public class ImageExportParameters
        {

            public  int Dpi { get; set; }
        }

    }
}
