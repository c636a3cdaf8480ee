// Replacement for the outside library Microsoft.Msagl.GraphViewerGdi: LayoutMethod, written from
// the callers (src/TargetMapping/NetworkView.xaml.cs).
namespace Microsoft.Msagl.GraphViewerGdi
{
	/// <summary>
	/// The layout GViewer uses for a graph that names no layout settings of its own.
	/// </summary>
	public enum LayoutMethod
	{
		/// <summary>
		/// Layered (Sugiyama) layout.
		/// </summary>
		SugiyamaScheme
	}
}
