// Replacement for the outside library Microsoft.Msagl.Drawing: Node, its attributes and label,
// written from the callers (src/TargetMapping/NetworkView.xaml.cs).
using System.Collections.Generic;

namespace Microsoft.Msagl.Drawing
{
	/// <summary>
	/// Lets the host draw a node itself; returning true means it was drawn, false lets the viewer
	/// draw it with its current attributes.
	/// </summary>
	public delegate bool DelegateToOverrideNodeRendering(Node node, object graphics);

	/// <summary>
	/// A node of the graph: an id, a label drawn inside a shape, and the host's UserData.
	/// </summary>
	public class Node
	{
		private readonly List<Edge> _edges = new List<Edge>();

		public Node(string id)
		{
			Id = id;
			Label = new Label { Text = id };
		}

		public string Id { get; }
		public NodeAttr Attr { get; } = new NodeAttr();
		public Label Label { get; }
		public object UserData { get; set; }

		/// <summary>
		/// A hidden node is neither drawn nor hit by the mouse.
		/// </summary>
		public bool IsHidden { get; set; }

		public DelegateToOverrideNodeRendering DrawNodeDelegate { get; set; }

		/// <summary>
		/// The edges that start or end here.
		/// </summary>
		public IEnumerable<Edge> Edges
		{
			get { return _edges; }
		}

		internal void AddEdge(Edge edge)
		{
			_edges.Add(edge);
		}
	}

	/// <summary>
	/// How a node is drawn: outline colour and width, fill, shape and the space around its label.
	/// </summary>
	public class NodeAttr
	{
		public Color Color { get; set; } = Color.Black;
		public Color FillColor { get; set; } = Color.Transparent;
		public double LineWidth { get; set; } = 1;
		public Shape Shape { get; set; } = Shape.Ellipse;
		public int LabelMargin { get; set; } = 1;
	}

	/// <summary>
	/// The text of a node.
	/// </summary>
	public class Label
	{
		public string Text { get; set; }
		public Color FontColor { get; set; } = Color.Black;
		public double FontSize { get; set; } = 12;
	}

	/// <summary>
	/// The outline of a node: an ellipse around the label, or a circle around it.
	/// </summary>
	public enum Shape
	{
		Ellipse,
		Circle
	}
}
