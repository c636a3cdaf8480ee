// Replacement for the outside library Pathways (assembly PathwaysViewer): only the members the
// project calls, written from the callers.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Pathways.Elements;

namespace Pathways
{
	/// <summary>
	/// A pathway read from GPML: its data nodes, comments and literature references, and the
	/// current selection of shapes.
	/// </summary>
	public sealed class PathwayDocument
	{
		internal PathwayDocument(string name, List<Comment> comments, List<BiopaxReference> references)
		{
			Name = name;
			Comments = comments;
			BiopaxReferenceManager = new BiopaxReferenceManager(references);
			SelectedElements = new SelectedElementCollection(() => SelectionChanged?.Invoke(this, EventArgs.Empty));
		}

		public string Name { get; }
		public List<Comment> Comments { get; }
		public BiopaxReferenceManager BiopaxReferenceManager { get; }
		public List<IPathwayElement> ChildElements { get; } = new List<IPathwayElement>();
		public SelectedElementCollection SelectedElements { get; }

		public event EventHandler SelectionChanged;

		public void ClearSelection()
		{
			SelectedElements.Clear();
		}

		public IEnumerable<IShapeElement> FindShapeElementsByTextLabel(string textLabel)
		{
			return ChildElements.OfType<IShapeElement>().Where(e => e.TextLabel == textLabel).ToList();
		}

		public void AddToSelection(IEnumerable<IShapeElement> elements)
		{
			SelectedElements.AddRange(elements.Where(e => !IsSelected(e)));
		}

		public bool IsSelected(IShapeElement element)
		{
			return SelectedElements.Contains(element);
		}

		public void SetSelected(IShapeElement element)
		{
			AddToSelection(new[] { element });
		}
	}

	/// <summary>
	/// The selected shapes; every change raises the document's SelectionChanged once.
	/// </summary>
	public sealed class SelectedElementCollection : Collection<IShapeElement>
	{
		private readonly Action _changed;
		private bool _adding;

		internal SelectedElementCollection(Action changed)
		{
			_changed = changed;
		}

		public void AddRange(IEnumerable<IShapeElement> elements)
		{
			_adding = true;
			foreach (IShapeElement element in elements.ToList())
				Add(element);
			_adding = false;
			_changed();
		}

		protected override void InsertItem(int index, IShapeElement item)
		{
			base.InsertItem(index, item);
			if (!_adding)
				_changed();
		}

		protected override void RemoveItem(int index)
		{
			base.RemoveItem(index);
			_changed();
		}

		protected override void ClearItems()
		{
			base.ClearItems();
			_changed();
		}
	}

	/// <summary>
	/// The publication references of a document, in document order.
	/// </summary>
	public sealed class BiopaxReferenceManager
	{
		private readonly List<BiopaxReference> _references;

		internal BiopaxReferenceManager(List<BiopaxReference> references)
		{
			_references = references;
		}

		public List<BiopaxReference> GetAll()
		{
			return _references.ToList();
		}
	}
}
