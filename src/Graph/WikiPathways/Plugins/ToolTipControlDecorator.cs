/*
 * Sets each decorated control's tooltip. A data node labeled with a gene in the index gets a
 * DataNodeToolTip built from the index. Any other shape element gets its plain label, and every
 * other element gets no tooltip.
 */
using System.Windows;
using PathwaysViewer.Plugins;
using DataNode = Pathways.Elements.DataNode;

namespace TACViewerLibrary.Graph.WikiPathways.Plugins
{
    class ToolTipControlDecorator : ControlDecoratorPluginBase
    {
        private readonly AnalisysResultsTableIndex _index;

        public ToolTipControlDecorator(AnalisysResultsTableIndex index)
        {
            _index = index;
        }

        protected override void OnDecorate(FrameworkElement control, Pathways.Elements.IPathwayElement element)
        {
            // Cleared first, so redecorating a control drops whatever tooltip it had before.
            control.ToolTip = null;

            var dataNode = element as DataNode;
            if (dataNode != null && _index.ContainsGene(dataNode.TextLabel))
            {
                AddDataNodeToolTip(control, dataNode);
                // Returns so that the generic label tooltip does not overwrite the data node one.
                return;
            }

            var shapeElement = element as Pathways.Elements.IShapeElement;
            if (shapeElement != null)
            {
                AddGenericToolTip(control, shapeElement);
            }
        }

        private static void AddGenericToolTip(FrameworkElement control, Pathways.Elements.IShapeElement element)
        {
            control.ToolTip = element.TextLabel;
        }

        private void AddDataNodeToolTip(FrameworkElement control, Pathways.Elements.IShapeElement dataNode)
        {
            var gene = dataNode.TextLabel;
            // An empty label leaves the tooltip cleared.
            if (string.IsNullOrEmpty(gene))
            {
                return;
            }

            control.ToolTip = new DataNodeToolTip(_index, gene);
        }
    }
}
