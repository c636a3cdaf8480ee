/*
 * Attaches a SelectionAdorner to each control whose element is a DataNode labeled with a gene
 * known to the index. The plugin hands every adorner the same filtration provider, so unselected
 * outlines follow the current filter.
 */
using System.Windows;
using System.Windows.Documents;
using PathwaysViewer.Plugins;
using DataNode = Pathways.Elements.DataNode;

namespace TACViewerLibrary.Graph.WikiPathways.Plugins
{
    public class SelectionControlDecoratorPlugin : ControlDecoratorPluginBase
    {
        private readonly GenesFiltrationProvider _filtrationProvider;
        private readonly AnalisysResultsTableIndex _index;

        public SelectionControlDecoratorPlugin(GenesFiltrationProvider filtrationProvider, AnalisysResultsTableIndex index)
        {
            _filtrationProvider = filtrationProvider;
            _index = index;
        }

        protected override void OnDecorate(FrameworkElement control, Pathways.Elements.IPathwayElement element)
        {
            // Other element types, and data nodes whose label is not in the index, get no adorner.
            if (!(element is DataNode))
            {
                return;
            }

            var dataNode = (DataNode)element;
            if (!_index.ContainsGene(dataNode.TextLabel))
            {
                return;
            }

            // The adorner is placed in the adorner layer found above the control.
            var adornerLayer = AdornerLayer.GetAdornerLayer(control);
            var adorner = new SelectionAdorner(control, _filtrationProvider);
            adornerLayer.Add(adorner);
        }
    }
}
