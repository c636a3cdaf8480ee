// Replacement for the outside library Microsoft.Msagl.Drawing: Edge and its attributes, written
// from the callers (src/TargetMapping/NetworkView.xaml.cs).
namespace Microsoft.Msagl.Drawing
{
	/// <summary>
	/// An edge between two nodes, drawn as a line between their centres.
	/// </summary>
	public class Edge
	{
		internal Edge(Node source, Node target)
		{
			SourceNode = source;
			TargetNode = target;
		}

		public Node SourceNode { get; }
		public Node TargetNode { get; }
		public EdgeAttr Attr { get; } = new EdgeAttr();
	}

	/// <summary>
	/// How an edge is drawn.
	/// </summary>
	public class EdgeAttr
	{
		public Color Color { get; set; } = Color.Black;
		public ArrowStyle ArrowheadAtSource { get; set; } = ArrowStyle.None;
		public ArrowStyle ArrowheadAtTarget { get; set; } = ArrowStyle.None;
	}

	/// <summary>
	/// Arrowheads at the ends of an edge; the viewer draws plain lines, so only None is known.
	/// </summary>
	public enum ArrowStyle
	{
		None
	}
}
