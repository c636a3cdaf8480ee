/*
 * Builds a one-page landscape A4 FixedDocument for printing or viewing. Export turns the title,
 * legend, pathway drawing with its overlay, and histogram drawing into WPF elements, and
 * CreateLayout arranges them in a margined grid under a header of logos. The grid is placed in a
 * FixedPage, which goes into a PageContent added to the document. Every size comes from the single
 * A4PaperSize value, so the paginator, the page and the content grid stay consistent.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Printing;
using PathwaysViewer;

namespace TACViewerLibrary.Graph.WikiPathways.Export
{
    internal static  class DocumentExport
    {
       /// <summary>
       /// Stores the portrait size and derives landscape by swapping the dimensions: 793.92 ×
       /// 1122.24 becomes 1122.24 × 793.92.
       /// </summary>
       private struct PaperSize
        {
           public readonly Size Portrait;
            public readonly Size Landscape;

            public PaperSize(Size portrait)
            {
                Portrait = portrait;
                Landscape = new Size(portrait.Height, portrait.Width);
            }
        }

        /// <summary>
        /// Sizes are in WPF device-independent units, like the margins below.
        /// </summary>
        private static readonly PaperSize A4PaperSize = new PaperSize(new Size(793.92, 1122.24));

        /// <summary>
        /// The margins shrink the content grid to 1122.24 − 94.08 − 56.64 = 971.52 wide and 793.92
        /// − 56.64 − 56.64 = 680.64 tall.
        /// </summary>
        private const double TopMargin = 56.64;
        private const double BottomMargin= 56.64;
        private const double RightMargin = 56.64;
        private const double LeftMargin = 94.08;
        /// <summary>
        /// Creates every element first and then the layout, because CreateLayout places the
        /// elements into grids. The page and its PageContent are both forced to the landscape size
        /// and laid out before the page is added.
        /// </summary>
        public static FixedDocument Export(PathwayExportData pathwayData, Drawing legend, string title, ExportParameters exportParams)
        {
            FixedDocument fixedDoc = CreateDocument();

            TextBlock titleBlock = CreateTitle(title);
            Image legendBlock = CreateLegendBlock(legend);
            Image pathwayImage = CreatePathwayImage(pathwayData, exportParams);
            Image histogramImage = CreateHistogramImage(pathwayData);

            UIElement layout =CreateLayout(titleBlock, legendBlock,pathwayImage, histogramImage, exportParams);

            double width = A4PaperSize.Landscape.Width;
            double height = A4PaperSize.Landscape.Height;

            FixedPage fixedPage = CreatePage(layout);
            fixedPage.Width = width;
            fixedPage.Height = height;
            fixedPage.UpdateLayout();

            PageContent pageContent = CreatePageContent(fixedPage);
            pageContent.Width = width;
            pageContent.Height = height;
            pageContent.UpdateLayout();

            AddContentToDocument(fixedDoc, pageContent);

            // Marks the document as landscape for the printer; CustomDocumentViewer replaces this
            // ticket with the dialog's ticket when printing.
            fixedDoc.PrintTicket = new PrintTicket{ PageOrientation = PageOrientation.Landscape};

            return fixedDoc;

        }

        private static Image CreateHistogramImage(PathwayExportData pathwayData)
        {
            var histogramDrawing = pathwayData.GetHistogramDrawing();
            var drawingImage = new DrawingImage(histogramDrawing.Drawing);
            return CreateImageControl(drawingImage);
        }

        private static Image CreateLegendBlock(Drawing legend)
        {
            var drawingImage = new DrawingImage(legend);
            return CreateImageControl(drawingImage);
        }

        private static Image CreatePathwayImage(PathwayExportData pathwayData, ExportParameters parameters)
        {
            // Append opens a context that adds to the existing group's children, so the overlay is
            // drawn over the pathway, followed by a 1-unit silver outline of the group's bounds.
            DrawingGroup pathwayDrawing = pathwayData.GetPathwayDrawing(parameters.ExportPathwayZoomed).Drawing;

            DrawingContext overlayContext = pathwayDrawing.Append();
            overlayContext.DrawDrawing(pathwayData.GetOverlayDrawing(parameters.ExportPathwayZoomed).Drawing);
            overlayContext.DrawRectangle(null, new Pen(Brushes.Silver, 1), pathwayDrawing.Bounds);
            // Closing the context is what commits the appended drawings to the group; the content
            // is not added without it.
            overlayContext.Close();

            var drawingImage = new DrawingImage(pathwayDrawing);
            return CreateImageControl(drawingImage);

        }

        private static void AddContentToDocument(FixedDocument fixedDoc, PageContent pageContent)
        {
            fixedDoc.Pages.Add(pageContent);
        }

        private static PageContent CreatePageContent(FixedPage fixedPage)
        {
            var pageContent = new PageContent {Child = fixedPage};

            return pageContent;
        }


        private static FixedPage CreatePage(UIElement layout )
        {
            
            var fixedPage = new FixedPage { Children = {layout} };
            fixedPage.UpdateLayout();
            return fixedPage;
        }

        private static FixedDocument CreateDocument()
        {
            // The paginator page size matches the fixed page set in Export, so each reports
            // landscape A4.
            FixedDocument fixedDoc = new FixedDocument
            {
                DocumentPaginator = { PageSize = new Size( A4PaperSize.Landscape.Width, A4PaperSize.Landscape.Height) }
            };

            return fixedDoc;
        }

        /// <summary>
        /// The outer grid has two auto rows: row 0 holds the header and row 1 holds the images.
        /// Column definitions are added only when both images are exported (an auto column for the
        /// histogram and a star column for the pathway), and the header then spans both. Otherwise
        /// there is one implicit column and whichever image is exported goes to column 0. With
        /// neither image exported, only the header is shown.
        /// </summary>
        private static UIElement CreateLayout(UIElement titleBlock, FrameworkElement legendImage, FrameworkElement pathwayImage, FrameworkElement histogramImage, ExportParameters exportParameters)
        {
            bool includeBothImages = false;

            // The width and height subtract the margins, and Margin adds them back, so the grid
            // plus its margin fills the page exactly: 94.08 + 971.52 + 56.64 = 1122.24.
            var contentGrid = new Grid
            {
                Width = A4PaperSize.Landscape.Width - LeftMargin - RightMargin,
                Height = A4PaperSize.Landscape.Height - TopMargin - BottomMargin,
                Margin = new Thickness(LeftMargin, TopMargin, RightMargin, BottomMargin),
            };
         

            contentGrid.RowDefinitions.Add(new RowDefinition(){Height = GridLength.Auto});
            contentGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

            if (exportParameters.ExportHistogram && exportParameters.ExportPathway)
            {
                contentGrid.ColumnDefinitions.Add( new ColumnDefinition() { Width = GridLength.Auto });
                contentGrid.ColumnDefinitions.Add(new ColumnDefinition());
                includeBothImages = true;
            }
            // The header has three columns (auto, star, auto) and two rows. The logos span both
            // rows at the left and right, the title sits in the middle of row 0 and the legend
            // sits in the middle of row 1.
            var headerGrid = new Grid();
            headerGrid.Margin = new Thickness(0,0,0,5);
            headerGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = GridLength.Auto });
            headerGrid.ColumnDefinitions.Add(new ColumnDefinition());
            headerGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = GridLength.Auto });
            headerGrid.RowDefinitions.Add(new RowDefinition());
            headerGrid.RowDefinitions.Add(new RowDefinition());

            Uri tacLogoUri = new Uri("pack://application:,,,/TACResources;component/icons/telraVo_Logo_Transparent.png", UriKind.RelativeOrAbsolute);
            Image tacLogo = new Image { Source = new BitmapImage(tacLogoUri), Width = 200, Stretch = Stretch.Uniform, HorizontalAlignment = HorizontalAlignment.Left };

            Uri wpLogoUri = new Uri("pack://application:,,,/PathwaysViewer;component/images/Wikipathways_logo_text_500.png", UriKind.RelativeOrAbsolute);
            Image wpLogo = new Image { Source = new BitmapImage(wpLogoUri), Width = 50, Stretch = Stretch.Uniform, HorizontalAlignment = HorizontalAlignment.Right };

            Grid.SetColumn(tacLogo, 0);
            Grid.SetRow(tacLogo, 0);
            Grid.SetRowSpan(tacLogo, 2);

            Grid.SetColumn(wpLogo, 2);
            Grid.SetRow(wpLogo, 0);
            Grid.SetRowSpan(wpLogo, 2);

            Grid.SetColumn(titleBlock, 1);
            Grid.SetRow(titleBlock, 0);

            Grid.SetColumn(legendImage, 1);
            Grid.SetRow(legendImage, 1);

            Grid.SetColumn(headerGrid, 0);
            Grid.SetRow(headerGrid, 0);
            if (includeBothImages)
            {
                Grid.SetColumnSpan(headerGrid, 2);
            }

            headerGrid.Children.Add(tacLogo);
            headerGrid.Children.Add(wpLogo);
            headerGrid.Children.Add(legendImage);
            headerGrid.Children.Add(titleBlock);
            
            contentGrid.Children.Add(headerGrid);
            
            //Histogram row
            if (exportParameters.ExportHistogram)
            {
                // Top alignment keeps a shrunken image at the top of its row instead of centring
                // it vertically.
                histogramImage.VerticalAlignment = VerticalAlignment.Top;
                contentGrid.Children.Add(histogramImage);
                Grid.SetColumn(histogramImage, 0);
                Grid.SetRow(histogramImage, 1);
            }

            if (exportParameters.ExportPathway)
            {
                pathwayImage.VerticalAlignment = VerticalAlignment.Top;
                contentGrid.Children.Add(pathwayImage);
                // The pathway shares column 0 unless the two-column layout was built for both
                // images.
                Grid.SetColumn(pathwayImage, includeBothImages ? 1 : 0);
                Grid.SetRow(pathwayImage, 1);
            }

  
            return contentGrid;
        }

    

       /// <summary>
       /// A bold 14-point title that wraps within the header's middle column and is centred there.
       /// </summary>
       private static TextBlock CreateTitle(string title)
        {
            var titleBlock = new TextBlock(new Bold(new Run(title)))
            {
                FontSize = 14,
                HorizontalAlignment = HorizontalAlignment.Center,
                TextWrapping = TextWrapping.Wrap,
                TextAlignment = TextAlignment.Center
            };
            return titleBlock;
        }

        /// <summary>
        /// With Uniform and DownOnly, an image shrinks to fit its cell while keeping its aspect
        /// ratio, but it never grows beyond its natural size.
        /// </summary>
        private static Image CreateImageControl(ImageSource source)
        {
            return new Image() { Source = source, Stretch = Stretch.Uniform, StretchDirection = StretchDirection.DownOnly };
        }
    }
}
