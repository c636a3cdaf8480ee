// The project's files import the namespaces TACPCALibrary.PCA, TACPCALibrary.Config and TACPCALibrary.Visual3D
// (ClusteringControlBase.cs, DistanceMatrixPlotVM.cs, LinePlotXLabelControl.cs, PValueType.cs) but use no type from
// them. A C# namespace exists only while it holds a type, so each gets one empty internal type.
namespace TACPCALibrary.PCA
{
	internal static class PCANamespace
	{
	}
}

namespace TACPCALibrary.Config
{
	internal static class PCAConfigNamespace
	{
	}
}

namespace TACPCALibrary.Visual3D
{
	internal static class PCAVisual3DNamespace
	{
	}
}
