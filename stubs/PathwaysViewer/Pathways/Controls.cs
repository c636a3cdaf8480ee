// Replacement for the outside libraries Pathways.UI and Pathways.UI.Controls (assembly
// PathwaysViewer): only the members the project calls, written from the callers.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using Pathways.Elements;
using Pathways.UI.Controls;

namespace Pathways.UI.Controls
{
	/// <summary>
	/// A control that draws one pathway element.
	/// </summary>
	public interface IPathwayControl
	{
		IPathwayElement Element { get; }
	}

	/// <summary>
	/// Draws a shape element as a rectangle with its label centred; CustomBackground replaces
	/// the white fill.
	/// </summary>
	public class ShapeControlBase : FrameworkElement, IPathwayControl
	{
		private Brush _customBackground;

		public ShapeControlBase(IShapeElement element)
		{
			Element = element;
			Width = element.Bounds.Width;
			Height = element.Bounds.Height;
			Canvas.SetLeft(this, element.Bounds.Left);
			Canvas.SetTop(this, element.Bounds.Top);
		}

		public IPathwayElement Element { get; }

		public Brush CustomBackground
		{
			get { return _customBackground; }
			set
			{
				_customBackground = value;
				InvalidateVisual();
			}
		}

		protected override void OnRender(DrawingContext drawingContext)
		{
			drawingContext.DrawRectangle(CustomBackground ?? Brushes.White, new Pen(Brushes.Black, 1), new Rect(RenderSize));
			var text = new FormattedText(((IShapeElement)Element).TextLabel ?? string.Empty, CultureInfo.CurrentUICulture, FlowDirection.LeftToRight,
				new Typeface("Arial"), 10, Brushes.Black, VisualTreeHelper.GetDpi(this).PixelsPerDip);
			drawingContext.DrawText(text, new Point((RenderSize.Width - text.Width) / 2, (RenderSize.Height - text.Height) / 2));
		}
	}
}

namespace Pathways.UI
{
	/// <summary>
	/// The board a pathway document is drawn on: one ShapeControlBase per shape element.
	/// </summary>
	public class PathwayCanvas : Canvas
	{
		/// <summary>
		/// Draws the document's shapes (after removing the previous ones) and returns their controls.
		/// A right click on a node with literature references passes them to showReferences.
		/// </summary>
		public List<FrameworkElement> Show(PathwayDocument document, Action<BiopaxReference[]> showReferences)
		{
			Clear();
			var controls = document.ChildElements.OfType<IShapeElement>().Select(e => (FrameworkElement)new ShapeControlBase(e)).ToList();
			foreach (FrameworkElement control in controls)
			{
				Children.Add(control);
				var node = ((IPathwayControl)control).Element as DataNode;
				if (node != null && node.References.Length > 0)
					control.MouseRightButtonUp += (s, e) => showReferences?.Invoke(node.References);
			}
			Width = controls.Select(c => Canvas.GetLeft(c) + c.Width).DefaultIfEmpty(0).Max();
			Height = controls.Select(c => Canvas.GetTop(c) + c.Height).DefaultIfEmpty(0).Max();
			return controls;
		}

		/// <summary>
		/// Removes the shapes and the adorners the plugins put on them.
		/// </summary>
		public void Clear()
		{
			AdornerLayer layer = AdornerLayer.GetAdornerLayer(this);
			foreach (UIElement child in Children)
			{
				foreach (Adorner adorner in layer?.GetAdorners(child) ?? new Adorner[0])
					layer.Remove(adorner);
			}
			Children.Clear();
		}
	}
}
