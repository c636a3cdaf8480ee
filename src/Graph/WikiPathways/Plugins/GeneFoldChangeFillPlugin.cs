/*
 * Paints each decorated shape whose label is a gene in the index with a background of colored
 * bars, one bar per fold change in that gene's passed rows. Bars for positive fold changes fill
 * the upper half and bars for negative ones fill the lower half, and each half is split evenly
 * among its values. The plugin keeps every decorated control together with its element. A filter
 * change (through FoldChangesProvider) or a color scale change (through FoldChangeColorProvider)
 * then repaints all of them. The list is cleared when the document unloads, and Dispose detaches
 * both providers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using Pathways;
using Pathways.UI.Controls;
using PathwaysViewer.Plugins;
using TACResources.ColorScale;
using DataNode = Pathways.Elements.DataNode;

namespace TACViewerLibrary.Graph.WikiPathways.Plugins
{
    public class GeneFoldChangeFillPlugin : ControlDecoratorPluginBase, IDisposable
    {
        private readonly AnalisysResultsTableIndex _index;
        private FoldChangesProvider _fcProvider;
        private FoldChangeColorProvider _colorProvider;
        /// <summary>
        /// Control and element pairs remembered so that later change events can repaint them.
        /// </summary>
        private readonly List<Tuple<ShapeControlBase, Pathways.Elements.IShapeElement>> _decoratedItems;

        public GeneFoldChangeFillPlugin(AnalisysResultsTableIndex index, GenesFiltrationProvider genesFiltrationProvider, FloatColorScaleVM fcColorScale)
        {
            _index = index;

            _fcProvider = new FoldChangesProvider(_index, genesFiltrationProvider);
            _fcProvider.FoldChangesChanged += FoldChangesChanged;

            _colorProvider = new FoldChangeColorProvider(fcColorScale);
            _colorProvider.ColorChanged += FoldChangesChanged;

            _decoratedItems = new List<Tuple<ShapeControlBase, Pathways.Elements.IShapeElement>>();
        }

        private void FoldChangesChanged(object sender, EventArgs eventArgs)
        {
            // Both providers' events arrive here, and each one repaints every remembered shape.
            foreach (var i in _decoratedItems)
            {
                FillShapeWithFoldChanges(i.Item1, i.Item2);
            }
        }

        protected override void OnDecorate(FrameworkElement control, Pathways.Elements.IPathwayElement element)
        {
            // Only shape controls paired with shape elements are painted. Anything else is left
            // undecorated and not remembered.
            if (!(control is ShapeControlBase))
            {
                return;
            }
            if (!(element is Pathways.Elements.IShapeElement))
            {
                return;
            }

            var shapeControl = (ShapeControlBase)control;
            var shapeElement = (Pathways.Elements.IShapeElement)element;

            FillShapeWithFoldChanges(shapeControl, shapeElement);

            // Recorded after the first fill. Decorating the same control again adds a second
            // entry, so it gets repainted twice.
            _decoratedItems.Add(new Tuple<ShapeControlBase,Pathways.Elements.IShapeElement>(shapeControl, shapeElement));
        }

        private void FillShapeWithFoldChanges(ShapeControlBase shapeControl, Pathways.Elements.IShapeElement shapeElement)
        {
            string gene = shapeElement.TextLabel;
            // Labels that are empty or not in the index return early and leave the control's
            // existing background untouched.
            if (string.IsNullOrEmpty(gene) || !_index.ContainsGene(gene))
            {
                return;
            }

            var drawingVisual = new DrawingVisual();
            using (var context = drawingVisual.RenderOpen())
            {
                var foldChanges = _fcProvider.GetFoldChanges(gene);
                var foldChangeColors = _colorProvider.GetColors(foldChanges);
                // Bars are sized to the control's Width and Height at the moment of painting.
                DrawFoldChanges(context, foldChangeColors, shapeControl.Width, shapeControl.Height);
            }

            var brush = new DrawingBrush(drawingVisual.Drawing);
            // Freezing makes the brush immutable before it is assigned to the control.
            brush.Freeze();
            shapeControl.CustomBackground = brush;
        }

        public override void OnDocumentUnload(PathwayDocument document)
        {
            _decoratedItems.Clear();
        }

        private static void DrawFoldChanges(DrawingContext drawingContext, IReadOnlyCollection<FoldChangeColor> foldChanges, double width, double height)
        {
            // A fold change of exactly zero is in neither list, so it is not drawn.
            var positives = foldChanges.Where(fc => fc.FoldChange > 0).ToArray();
            var negatives = foldChanges.Where(fc => fc.FoldChange < 0).ToArray();

            // Example: a height of 40 puts positives in y 0 to 20 and negatives in y 20 to 40.
            double halfHeight = height / 2;

            var positiveBounds = new Rect(new Size(width, halfHeight));
            var negativeBounds = new Rect(new Point(0, halfHeight), new Size(width, halfHeight));

            DrawFoldChanges(positiveBounds, positives, drawingContext);
            DrawFoldChanges(negativeBounds, negatives, drawingContext);
        }

        private static void DrawFoldChanges(Rect bounds, IReadOnlyList<FoldChangeColor> foldChanges, DrawingContext drawingContext)
        {
            int foldChangesCount = foldChanges.Count;
            // Example: a width of 90 with 3 values gives bars 30 wide at x 0, 30 and 60. With no
            // values the loop never runs and that half stays empty. X positions start at 0, which
            // matches both halves because each begins at x 0.
            double boundsPartWidth = bounds.Width / foldChangesCount;

            for (int i = 0; i < foldChangesCount; i++)
            {
                var foldChangeBounds = new Rect(
                    new Point(i * boundsPartWidth, bounds.Top),
                    new Point((i + 1) * boundsPartWidth, bounds.Bottom));
                var foldChangeBrush = new SolidColorBrush(foldChanges[i].Color);
                // Each bar gets a 1-unit dark gray outline, so adjacent bars of the same color
                // stay distinguishable.
                var pen = new Pen(Brushes.DarkGray, 1);

                drawingContext.DrawRectangle(foldChangeBrush, pen, foldChangeBounds);
            }
        }

        public void Dispose()
        {
            // Handlers are removed before each provider is disposed, so no repaint can run against
            // a disposed provider.
            if (_fcProvider != null)
            {
                _fcProvider.FoldChangesChanged -= FoldChangesChanged;
                _fcProvider.Dispose();
                _fcProvider = null;
            }
            if (_colorProvider != null)
            {
                _colorProvider.ColorChanged -= FoldChangesChanged;
                _colorProvider.Dispose();
                _colorProvider = null;
            }
        }
    }
}
