// Replacement for the outside library PathwaysViewer: only the members the project calls, written
// from the callers.
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace PathwaysViewer
{
	/// <summary>
	/// The shown pathway, its overlay (the plugins' adorners) and the pathway list, as bitmaps or
	/// drawings. Safe to call from any thread: the work runs on the viewer's dispatcher.
	/// </summary>
	public sealed class PathwayExportData
	{
		private readonly FrameworkElement _pathway;
		private readonly Visual _overlay;
		private readonly FrameworkElement _histogram;
		private readonly double _zoom;

		internal PathwayExportData(FrameworkElement pathway, Visual overlay, FrameworkElement histogram, double zoom)
		{
			_pathway = pathway;
			_overlay = overlay;
			_histogram = histogram;
			_zoom = zoom;
		}

		public BitmapSource GetPathwayBitmap(int dpi, bool zoomed)
		{
			return _pathway.Dispatcher.Invoke(() => GraphicsExportHelper.Render(_pathway, PathwaySize, Scale(zoomed), dpi, dpi));
		}

		public BitmapSource GetOverlayBitmap(int dpi, bool zoomed)
		{
			return _pathway.Dispatcher.Invoke(() => GraphicsExportHelper.Render(_overlay, PathwaySize, Scale(zoomed), dpi, dpi));
		}

		public BitmapSource GetHistogramBitmap(int dpi)
		{
			return _pathway.Dispatcher.Invoke(() => GraphicsExportHelper.Render(_histogram, _histogram.RenderSize, 1, dpi, dpi));
		}

		public DrawingVisual GetPathwayDrawing(bool zoomed)
		{
			return _pathway.Dispatcher.Invoke(() => GraphicsExportHelper.CreateDrawing(_pathway, Scale(zoomed)));
		}

		public DrawingVisual GetOverlayDrawing(bool zoomed)
		{
			return _pathway.Dispatcher.Invoke(() => GraphicsExportHelper.CreateDrawing(_overlay, Scale(zoomed)));
		}

		public DrawingVisual GetHistogramDrawing()
		{
			return _pathway.Dispatcher.Invoke(() => GraphicsExportHelper.CreateDrawing(_histogram, 1));
		}

		private Size PathwaySize => new Size(_pathway.Width, _pathway.Height);

		private double Scale(bool zoomed)
		{
			return zoomed ? _zoom : 1;
		}
	}

	/// <summary>
	/// Bitmaps and vector drawings of visuals, for image export and printing.
	/// </summary>
	public static class GraphicsExportHelper
	{
		public static RenderTargetBitmap CreateControlBitmap(Visual visual, double width, double height, int dpiX, int dpiY)
		{
			return visual.Dispatcher.Invoke(() =>
			{
				Size size = EnsureLayout(visual, new Size(width, height));
				return Render(visual, size, 1, dpiX, dpiY);
			});
		}

		public static DrawingVisual CreateControlGrapthics(FrameworkElement element)
		{
			EnsureLayout(element, element.RenderSize);
			return CreateDrawing(element, 1);
		}

		/// <summary>
		/// Renders the area (0,0)-size of the visual, scaled, through a visual brush so that the
		/// visual's own offset in its parent does not shift the picture.
		/// </summary>
		internal static RenderTargetBitmap Render(Visual visual, Size size, double scale, int dpiX, int dpiY)
		{
			var target = new Rect(0, 0, Math.Max(1, size.Width * scale), Math.Max(1, size.Height * scale));
			var drawing = new DrawingVisual();
			using (DrawingContext context = drawing.RenderOpen())
			{
				var brush = new VisualBrush(visual)
				{
					Viewbox = new Rect(0, 0, Math.Max(1, size.Width), Math.Max(1, size.Height)),
					ViewboxUnits = BrushMappingMode.Absolute,
					Stretch = Stretch.Fill
				};
				context.DrawRectangle(brush, null, target);
			}
			var bitmap = new RenderTargetBitmap((int)Math.Ceiling(target.Width * dpiX / 96), (int)Math.Ceiling(target.Height * dpiY / 96),
				dpiX, dpiY, PixelFormats.Pbgra32);
			bitmap.Render(drawing);
			return bitmap;
		}

		/// <summary>
		/// The visual and its visible descendants as one vector drawing, scaled.
		/// </summary>
		internal static DrawingVisual CreateDrawing(Visual visual, double scale)
		{
			var result = new DrawingVisual();
			using (DrawingContext context = result.RenderOpen())
			{
				context.PushTransform(new ScaleTransform(scale, scale));
				DrawVisual(context, visual);
				context.Pop();
			}
			return result;
		}

		private static void DrawVisual(DrawingContext context, Visual visual)
		{
			Drawing drawing = VisualTreeHelper.GetDrawing(visual);
			if (drawing != null)
				context.DrawDrawing(drawing);
			for (int i = 0; i < VisualTreeHelper.GetChildrenCount(visual); i++)
			{
				var child = VisualTreeHelper.GetChild(visual, i) as Visual;
				if (child == null || (child is UIElement && ((UIElement)child).Visibility != Visibility.Visible))
					continue;
				Vector offset = VisualTreeHelper.GetOffset(child);
				Transform transform = VisualTreeHelper.GetTransform(child);
				context.PushTransform(new TranslateTransform(offset.X, offset.Y));
				context.PushTransform(transform ?? Transform.Identity);
				DrawVisual(context, child);
				context.Pop();
				context.Pop();
			}
		}

		/// <summary>
		/// An element that was never laid out (e.g. one kept only in resources) is measured and
		/// arranged at its desired size, which is then used for a zero size.
		/// </summary>
		private static Size EnsureLayout(Visual visual, Size size)
		{
			var element = visual as UIElement;
			if (element == null || (size.Width > 0 && size.Height > 0))
				return size;
			element.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
			element.Arrange(new Rect(element.DesiredSize));
			element.UpdateLayout();
			return element.DesiredSize;
		}
	}
}
