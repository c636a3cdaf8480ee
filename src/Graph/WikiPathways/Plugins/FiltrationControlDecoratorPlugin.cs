/*
 * Plugin that adds a FiltrationAdorner to the control of each DataNode whose text label appears in
 * the analysis results index. Other element types and genes missing from the index are left
 * undecorated.
 */
using System.Windows;
using System.Windows.Documents;
using Pathways.Elements;
using PathwaysViewer.Plugins;

namespace TACViewerLibrary.Graph.WikiPathways.Plugins
{
    class FiltrationControlDecoratorPlugin : ControlDecoratorPluginBase
    {
        private readonly GenesFiltrationProvider _filtrationProvider;
        private readonly AnalisysResultsTableIndex _index;

        public FiltrationControlDecoratorPlugin(GenesFiltrationProvider filtrationProvider, AnalisysResultsTableIndex index)
        {
            _filtrationProvider = filtrationProvider;
            _index = index;
        }

        protected override void OnDecorate(FrameworkElement control, IPathwayElement element) {
            if (!(element is DataNode)) {
                return;
            }

            var dataNode = (DataNode)element;
            if (!_index.ContainsGene(dataNode.TextLabel)) {
                return;
            }

            // The adorner is placed in the control's adorner layer, so it draws above the control.
            var layer = AdornerLayer.GetAdornerLayer(control);

            var adorner = new FiltrationAdorner(_filtrationProvider, control);
            layer.Add(adorner);
        }
    }
}
