// Replacement for the outside library PathwaysViewer: only the members the project calls, written
// from the callers.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using Pathways;
using Pathways.Elements;
using PathwaysViewer.Plugins;

namespace PathwaysViewer
{
	/// <summary>
	/// One entry of the pathway list; LoadAsync reads its document info.
	/// </summary>
	public interface IPathwayListItem
	{
		string Name { get; }
		PathwayDocumentInfo PathwayDocumentInfo { get; }
		Task LoadAsync();
	}

	/// <summary>
	/// Supplies the items of the pathway list.
	/// </summary>
	public interface IPathwayViewerDataSource
	{
		Task<IEnumerable<IPathwayListItem>> GetItemsAsync();
	}

	/// <summary>
	/// Lists the pathways a source offers.
	/// </summary>
	public interface IPathwayInfoSource
	{
		Task<IEnumerable<IPathwayInfo>> ListPathwaysAsync();
	}

	/// <summary>
	/// What the owner of a PathwaysPlot sets up before listing: list filters, sort keys,
	/// plugins, the data source and how to show literature references.
	/// </summary>
	public sealed class PathwaysViewerConfiguration
	{
		public PathwaysListFilters PathwaysListFilters { get; } = new PathwaysListFilters();
		public List<IPathwaysViewerPlugin> Plugins { get; } = new List<IPathwaysViewerPlugin>();
		public List<SortByProperty> SortBy { get; } = new List<SortByProperty>();
		/// <summary>
		/// Names of the item properties the search text is matched against (shown to the user).
		/// </summary>
		public List<string> FilterBy { get; } = new List<string>();
		public IPathwayViewerDataSource ViewerDataSource { get; set; }
		public Action<BiopaxReference[]> BiopaxReferenceDisplayFunc { get; set; }
	}

	/// <summary>
	/// An item stays listed while every filter accepts it with the current search text.
	/// </summary>
	public sealed class PathwaysListFilters
	{
		public List<Func<IPathwayListItem, string, bool>> Filters { get; } = new List<Func<IPathwayListItem, string, bool>>();

		public event EventHandler FilteringParametesChanged;

		internal event EventHandler FilteringComplete;

		public void NotifyFilteringParametersChanged()
		{
			FilteringParametesChanged?.Invoke(this, EventArgs.Empty);
		}

		/// <summary>
		/// Makes the viewer filter and sort its list again.
		/// </summary>
		public void NotifyFilteringComplete()
		{
			FilteringComplete?.Invoke(this, EventArgs.Empty);
		}

		internal bool Accepts(IPathwayListItem item, string searchText)
		{
			return Filters.All(filter => filter(item, searchText));
		}
	}

	/// <summary>
	/// A sort key of the pathway list; only selectable keys are offered to the user, the others
	/// break ties.
	/// </summary>
	public sealed class SortByProperty
	{
		public SortByProperty(string propertyName, ListSortDirection direction, bool isSelectable, string displayName)
		{
			PropertyName = propertyName;
			Direction = direction;
			IsSelectable = isSelectable;
			DisplayName = displayName;
		}

		public string PropertyName { get; }
		public ListSortDirection Direction { get; }
		public bool IsSelectable { get; }
		public string DisplayName { get; }

		public override string ToString()
		{
			return DisplayName ?? PropertyName;
		}
	}

	/// <summary>
	/// A pathway document that could not be read.
	/// </summary>
	public class PathwayDocumentLoadException : Exception
	{
		public PathwayDocumentLoadException(Exception innerException)
			: base("The pathway document could not be read.", innerException)
		{
		}
	}

	/// <summary>
	/// A document that is XML but not GPML.
	/// </summary>
	public class PathwayDocumentValidationException : Exception
	{
		public PathwayDocumentValidationException(string message)
			: base(message)
		{
		}
	}

	/// <summary>
	/// Handler of PathwaysPlot.LoadingFailed.
	/// </summary>
	public delegate void LoadingFailedEventHandler(Exception exception);
}
