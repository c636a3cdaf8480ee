// Replacement for the outside library Pathways.Elements (assembly PathwaysViewer): only the members
// the project calls, written from the callers.
using System.Collections.Generic;
using System.Windows;

namespace Pathways.Elements
{
	/// <summary>
	/// An element drawn in a pathway, with its place on the board.
	/// </summary>
	public interface IPathwayElement
	{
		Rect Bounds { get; }
	}

	/// <summary>
	/// An element drawn as a labelled shape.
	/// </summary>
	public interface IShapeElement : IPathwayElement
	{
		string TextLabel { get; }
		string GraphId { get; }
		PathwayDocument Document { get; }
	}

	/// <summary>
	/// A GPML DataNode (gene product, protein, metabolite…).
	/// </summary>
	public sealed class DataNode : IShapeElement
	{
		internal DataNode(PathwayDocument document, string textLabel, string graphId, Rect bounds, BiopaxReference[] references)
		{
			Document = document;
			TextLabel = textLabel;
			GraphId = graphId;
			Bounds = bounds;
			References = references;
		}

		public string TextLabel { get; }
		public string GraphId { get; }
		public PathwayDocument Document { get; }
		public Rect Bounds { get; }
		internal BiopaxReference[] References { get; }
	}

	/// <summary>
	/// A GPML Biopax PublicationXref; Number is its 1-based place in the document's list.
	/// </summary>
	public sealed class BiopaxReference
	{
		internal BiopaxReference(int number, string id, string database, string title, string source, string year, List<string> authors)
		{
			Number = number;
			Id = id;
			Database = database;
			Title = title;
			Source = source;
			Year = year;
			Authors = authors;
		}

		public int Number { get; }
		public string Id { get; }
		public string Database { get; }
		public string Title { get; }
		public string Source { get; }
		public string Year { get; }
		public List<string> Authors { get; }
	}

	/// <summary>
	/// A GPML Comment of the pathway.
	/// </summary>
	public sealed class Comment
	{
		internal Comment(string text, string source)
		{
			Text = text;
			Source = source;
		}

		public string Text { get; }
		public string Source { get; }
	}
}
