/*
 * Prints the element at its laid-out size: it returns early if there is nothing to draw or the
 * user cancels the dialog, then paints the element through a visual brush onto a new page, scaled
 * uniformly.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace TACResources.Print
{
	/// <summary>
	/// Prints an element through the WPF print dialog, scaled to fit the printable area.
	/// </summary>
	public static class PrintHelper
	{
		public static void Print(FrameworkElement element, string jobName)
		{
			double width = element.ActualWidth, height = element.ActualHeight;
			// A zero size leaves nothing to draw and would make the scale below divide by zero.
			if (width <= 0 || height <= 0)
				return;

			var dialog = new PrintDialog();
			if (dialog.ShowDialog() != true)
				return;

			// Taking the smaller ratio keeps the aspect ratio. For example, 800x400 on a 600x900
			// area gives min(0.75, 2.25) = 0.75, so the page is 600x300.
			double scale = Math.Min(dialog.PrintableAreaWidth / width, dialog.PrintableAreaHeight / height);
			var page = new DrawingVisual();
			using (DrawingContext context = page.RenderOpen())
			{
				context.DrawRectangle(new VisualBrush(element), null, new Rect(0, 0, width * scale, height * scale));
			}
			dialog.PrintVisual(page, jobName);
		}
	}
}
