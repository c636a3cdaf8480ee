/*
 * Composes one raster image from prepared bitmaps of the legend, pathway, overlay and histogram,
 * plus a text title. CreateBitmap drops parts according to the export flags, Layout computes a
 * rectangle for each part and draws it into a DrawingVisual, and GraphicsExportHelper rasterises
 * the visual at the chosen DPI. The layout stacks the title and legend above a row of histogram
 * then pathway, centres the title and legend on the total width, and pads the result.
 */
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using PathwaysViewer;

namespace TACViewerLibrary.Graph.WikiPathways.Export
{
    public static class PathwayImageExport
    {
        /// <summary>
        /// Each rectangle starts Empty and stays Empty when its part is null; Rect.Union with Empty
        /// returns the other rectangle, so missing parts do not change the bounds.
        /// </summary>
        private class Layout
        {
            private const double Padding = 5;

            private Rect _titleBounds = Rect.Empty;
            private Rect _legendBounds = Rect.Empty;
            private Rect _pathwayBounds = Rect.Empty;
            private Rect _histogramBounds = Rect.Empty;
            private Rect _bounds;

            public FormattedText Title { get; set; }
            public BitmapSource Legend { get; set; }
            public BitmapSource Pathway { get; set; }
            public BitmapSource PathwayOverlay { get; set; }
            public BitmapSource Histogram { get; set; }

            /// <summary>
            /// Paints a white background over the padded bounds, then draws the parts. The overlay
            /// uses the pathway's rectangle, so it is scaled to the same area, and it is drawn
            /// after the silver border, on top of it.
            /// </summary>
            public void Render(DrawingContext context)
            {
                EnsureLayout();

                context.DrawRectangle(Brushes.White, null, _bounds);

                if (Title != null)
                {
                    context.DrawText(Title, _titleBounds.TopLeft);
                }
                if (Legend != null)
                {
                    context.DrawImage(Legend, _legendBounds);
                }
                
                if (Histogram != null)
                {
                    context.DrawImage(Histogram, _histogramBounds);
                }
                
                if (Pathway != null)
                {
                    context.DrawImage(Pathway, _pathwayBounds);
                    context.DrawRectangle(null, new Pen(Brushes.Silver, 1), _pathwayBounds);
                }

                if (PathwayOverlay != null)
                {
                    context.DrawImage(PathwayOverlay, _pathwayBounds);
                }
            }

            /// <summary>
            /// The order matters. Measure places each part at the origin, layout stacks the parts
            /// vertically and places the pathway beside the histogram, the first union gives the
            /// width used for centring, arrange applies the centring and gaps, and the second union
            /// and padding give the final bounds. Example: title 200×20, legend 300×40, histogram
            /// 100×400, pathway 600×500. The first union is 700 wide, so the title goes to x=250
            /// and the legend to (200,25). The histogram moves to (0,70) and the pathway to
            /// (105,70), giving a union of 705×570 and padded bounds of (−10,−10,725,590).
            /// </summary>
            private void EnsureLayout()
            {
                // Measuring recreates the rectangles of present parts at the origin, so repeated
                // Render calls do not accumulate offsets.
                MeasureElements();
                PerformLayout();
                CalculateBounds();

                Arrange();
                CalculateBounds();
                AddPadding();
            }

            private void MeasureElements()
            {
                MeasureTitle();
                MeasureLegend();
                MeasurePathway();
                MeasureHistogram();
            }

            private void PerformLayout()
            {
                LayoutTitle();
                LayoutLegend();
                LayoutHistogram();
                LayoutPathway();
            }

            private void Arrange()
            {
                ArrangeTitle();
                ArrangeLegend();
                ArrangeHistogram();
                ArrangePathway();
            }

            private void CalculateBounds()
            {
                _bounds = Rect.Union(_titleBounds, _legendBounds);
                _bounds = Rect.Union(_bounds, _histogramBounds);
                _bounds = Rect.Union(_bounds, _pathwayBounds);
            }

            private void AddPadding()
            {
                // Inflate grows every side by 10, so the bounds also extend to negative
                // coordinates, and the white background covers that margin.
                _bounds.Inflate(Padding * 2, Padding * 2);
            }

            private void ArrangePathway()
            {
                if (_pathwayBounds.IsEmpty)
                {
                    return;
                }

                // Shifts the pathway 5 right, leaving a gap after the histogram, and 10 down below
                // the legend.
                _pathwayBounds.Offset(Padding, Padding*2);
            }

            private void ArrangeHistogram()
            {
                if (_histogramBounds.IsEmpty)
                {
                    return;
                }


                _histogramBounds.Offset( 0, Padding * 2);
            }

            private void ArrangeLegend()
            {
                if (_legendBounds.IsEmpty)
                {
                    return;
                }

                // Centres on the width from the first union, which is taken before any arrange
                // offsets; the extra Padding separates the legend from the title.
                _legendBounds.Offset( (_bounds.Width / 2f) - (_legendBounds.Width / 2f), Padding);
            }

            private void ArrangeTitle()
            {
                if (_titleBounds.IsEmpty)
                {
                    return;
                }

                _titleBounds.Offset((_bounds.Width / 2f) - (_titleBounds.Width / 2f), 0);
            }

            private void LayoutPathway()
            {
                if (Pathway == null)
                {
                    return;
                }

                if (Title != null)
                {
                    _pathwayBounds.Offset(0, _titleBounds.Height);
                }
                if (Legend != null)
                {
                    _pathwayBounds.Offset(0, _legendBounds.Height);
                }
                if (Histogram != null)
                {
                    // The pathway sits to the right of the histogram, at the same vertical offset.
                    _pathwayBounds.Offset(_histogramBounds.Width, 0);
                }
            }

            private void LayoutHistogram()
            {
                if (Histogram == null)
                {
                    return;
                }

                if (Title != null)
                {
                    _histogramBounds.Offset(0, _titleBounds.Height);
                }
                if (Legend != null)
                {
                    _histogramBounds.Offset(0, _legendBounds.Height);
                }
            }

            private void LayoutLegend()
            {
                // The legend moves only when there is a title to sit under.
                if (Title == null || Legend == null)
                {
                    return;
                }

                _legendBounds.Offset(0, _titleBounds.Height);
            }

            private void LayoutTitle()
            {

            }

            private void MeasureHistogram()
            {
                if (Histogram == null)
                {
                    return;
                }

                // BitmapSource Width and Height are in device-independent units, which depend on
                // the bitmap's own DPI and not only on its pixel count.
                _histogramBounds = new Rect(0, 0, Histogram.Width, Histogram.Height);
            }

            private void MeasurePathway()
            {
                if (Pathway == null)
                {
                    return;
                }

                _pathwayBounds = new Rect(0, 0, Pathway.Width, Pathway.Height);
            }

            private void MeasureLegend()
            {
                if (Legend == null)
                {
                    return;
                }

                _legendBounds = new Rect(0, 0, Legend.Width, Legend.Height);
            }

            private void MeasureTitle()
            {
                if (Title == null)
                {
                    return;
                }

                _titleBounds = new Rect(0, 0, Title.Width, Title.Height);
                
            }
        }

        public static RenderTargetBitmap CreateBitmap(BitmapSource legend, BitmapSource pathway, BitmapSource pathwayOverlay, BitmapSource histogram, string title, ExportParameters exportParameters)
        {
            Layout layout = CreateLayout(legend, pathway, pathwayOverlay, histogram, title,exportParameters);
            DrawingVisual drawing = RenderLayout(layout);
            return CreateBitmap(exportParameters, drawing);
        }

        private static DrawingVisual RenderLayout(Layout layout)
        {
            var visual = new DrawingVisual();
            // Disposing the context closes it, which commits the drawing to the visual before it
            // is returned.
            using (DrawingContext dc = visual.RenderOpen())
            {
                layout.Render(dc);
            }

            return visual;
        }

        private static RenderTargetBitmap CreateBitmap(ExportParameters exportParameters ,ContainerVisual drawing)
        {
            // The bitmap size comes from the visual's content bounds, and the same DPI is used
            // horizontally and vertically.
            return GraphicsExportHelper.CreateControlBitmap( drawing, drawing.ContentBounds.Width, drawing.ContentBounds.Height, exportParameters.ImageParameters.Dpi, exportParameters.ImageParameters.Dpi);
        }

      

        private static Layout CreateLayout(BitmapSource legend, BitmapSource pathway, BitmapSource pathwayOverlay, BitmapSource histogram, string title, ExportParameters exportParameters)
        {
            // ExportPathway controls the legend, pathway, overlay and title together, while only
            // the histogram follows ExportHistogram. A histogram-only export therefore has no
            // title or legend.
            Layout layout = new Layout
            {
                Histogram = exportParameters.ExportHistogram ? histogram : null,
                Legend = exportParameters.ExportPathway ? legend : null,
                Pathway = exportParameters.ExportPathway ? pathway : null,
                PathwayOverlay = exportParameters.ExportPathway ? pathwayOverlay : null,
                Title =  exportParameters.ExportPathway ? CreateTitleText(title) : null,
            };
            return layout;
        }

        private static FormattedText CreateTitleText(string title)
        {
            var typeface = new Typeface(new FontFamily("Arial"), FontStyles.Normal, FontWeights.Bold, FontStretches.Normal);
            // Bold 14-point Arial in black, shaped for the current UI culture with left-to-right
            // flow.
            var formattedText = new FormattedText(title, CultureInfo.CurrentUICulture, FlowDirection.LeftToRight, typeface, 14, Brushes.Black);
            return formattedText;
        }
    }
}
