// Replacement for the outside library PathwaysViewer.Plugins: only the members the project calls,
// written from the callers.
using System.Collections.Generic;
using System.Windows;
using Pathways;
using Pathways.Elements;
using Pathways.UI.Controls;

namespace PathwaysViewer.Plugins
{
	/// <summary>
	/// Told by the viewer when a document is drawn (with its element controls) and when it goes.
	/// </summary>
	public interface IPathwaysViewerPlugin
	{
		void OnDocumentLoad(PathwayDocument document, IEnumerable<FrameworkElement> controls);
		void OnDocumentUnload(PathwayDocument document);
	}

	/// <summary>
	/// A plugin that decorates each element control of a drawn document.
	/// </summary>
	public abstract class ControlDecoratorPluginBase : IPathwaysViewerPlugin
	{
		public void OnDocumentLoad(PathwayDocument document, IEnumerable<FrameworkElement> controls)
		{
			foreach (FrameworkElement control in controls)
				OnDecorate(control, ((IPathwayControl)control).Element);
		}

		public virtual void OnDocumentUnload(PathwayDocument document)
		{
		}

		protected abstract void OnDecorate(FrameworkElement control, IPathwayElement element);
	}

	/// <summary>
	/// A plugin that works on the document model: subscribed while a document is shown.
	/// </summary>
	public abstract class DocumentModelPluginBase : IPathwaysViewerPlugin
	{
		void IPathwaysViewerPlugin.OnDocumentLoad(PathwayDocument document, IEnumerable<FrameworkElement> controls)
		{
			OnSubscribe(document);
		}

		void IPathwaysViewerPlugin.OnDocumentUnload(PathwayDocument document)
		{
			OnUnsubscribe(document);
		}

		protected abstract void OnSubscribe(PathwayDocument document);
		protected abstract void OnUnsubscribe(PathwayDocument document);
	}
}
