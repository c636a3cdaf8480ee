// Namespaces that src/ files import but take no type from. A C# namespace exists only when it holds a
// type, so each gets one empty internal type with a name nothing else uses.
//
// TACResources.Utils (imported by src/TargetMapping/SubTableColumnVM.cs) is deliberately not declared
// here yet: inside any TACResources.* namespace it would hide the TACLibrary.Utils class that the
// table code calls as `Utils.X(...)`. It can be added once those calls are written `TACLibrary.Utils.X(...)`.

namespace TACResources.Helpers
{
	internal static class HelpersNamespacePlaceholder { }
}

namespace TACResources.ClusteredHeatmap
{
	internal static class ClusteredHeatmapNamespacePlaceholder { }
}

namespace TACResources.Clustering
{
	internal static class ClusteringNamespacePlaceholder { }
}

namespace TACResources.Chart
{
	internal static class ChartNamespacePlaceholder { }
}

namespace TACResources.Windows
{
	internal static class WindowsNamespacePlaceholder { }
}

namespace TACResources.Views
{
	internal static class ViewsNamespacePlaceholder { }
}

namespace TACResources.Table.Views.Graph
{
	internal static class TableViewsGraphNamespacePlaceholder { }
}

namespace TACResources.TextUtil
{
	internal static class TextUtilNamespacePlaceholder { }
}

namespace TACResources.ExpressionColor
{
	internal static class ExpressionColorNamespacePlaceholder { }
}

namespace TACResources.Dialog
{
	internal static class DialogNamespacePlaceholder { }
}

namespace TACResources.DataSources
{
	internal static class DataSourcesNamespacePlaceholder { }
}

namespace TACResources.Common
{
	internal static class CommonNamespacePlaceholder { }
}
