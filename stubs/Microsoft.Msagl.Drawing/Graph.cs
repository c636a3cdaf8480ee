// Replacement for the outside library Microsoft.Msagl.Drawing: Graph and its attributes, written
// from the callers (src/TargetMapping/NetworkView.xaml.cs).
using System.Collections.Generic;
using Microsoft.Msagl.Core.Layout;

namespace Microsoft.Msagl.Drawing
{
	/// <summary>
	/// A graph of nodes found by id and the edges between them, with the layout settings a viewer
	/// lays it out with.
	/// </summary>
	public class Graph
	{
		private readonly List<Edge> _edges = new List<Edge>();

		public GraphAttr Attr { get; } = new GraphAttr();

		/// <summary>
		/// The nodes by id, in the order they were added.
		/// </summary>
		public Dictionary<string, Node> NodeMap { get; } = new Dictionary<string, Node>();

		public IEnumerable<Edge> Edges
		{
			get { return _edges; }
		}

		public int NodeCount
		{
			get { return NodeMap.Count; }
		}

		/// <summary>
		/// The layout to use; a viewer picks its own when this is null.
		/// </summary>
		public LayoutAlgorithmSettings LayoutAlgorithmSettings { get; set; }

		/// <summary>
		/// Returns the node with the id, adding a new one when there is none.
		/// </summary>
		public Node AddNode(string id)
		{
			var node = FindNode(id);
			if (node == null)
			{
				node = new Node(id);
				NodeMap.Add(id, node);
			}
			return node;
		}

		public void AddNode(Node node)
		{
			NodeMap[node.Id] = node;
		}

		public Node FindNode(string id)
		{
			Node node;
			return NodeMap.TryGetValue(id, out node) ? node : null;
		}

		/// <summary>
		/// Adds an edge between the nodes with the two ids, adding those nodes when missing.
		/// </summary>
		public Edge AddEdge(string source, string target)
		{
			var edge = new Edge(AddNode(source), AddNode(target));
			_edges.Add(edge);
			edge.SourceNode.AddEdge(edge);
			if (edge.TargetNode != edge.SourceNode)
				edge.TargetNode.AddEdge(edge);
			return edge;
		}
	}

	/// <summary>
	/// Graph-wide attributes.
	/// </summary>
	public class GraphAttr
	{
		/// <summary>
		/// The space kept around the drawing, in graph units.
		/// </summary>
		public double Margin { get; set; } = 10;
	}
}
