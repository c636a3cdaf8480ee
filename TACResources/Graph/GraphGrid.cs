using System;
using System.Windows;
using System.Windows.Media;

namespace TACResources.Graph
{
	/// <summary>
	/// Grid lines of a plot at the ticks of the scale controls beside it, which spread their
	/// numOfTicks labels evenly from one edge to the other, both edges included.
	/// </summary>
	public static class GraphGrid
	{
		/// <summary>
		/// Draws a vertical line at each X tick when showX, and a horizontal line at each Y tick
		/// when showY; fewer than two ticks give no lines.
		/// </summary>
		public static void Draw(DrawingContext drawingContext, Size size, bool showX, int numOfTicksX, bool showY, int numOfTicksY)
		{
			for (int i = 0; showX && i < numOfTicksX && numOfTicksX > 1; i++)
			{
				double x = GetPosition(i, numOfTicksX, size.Width);
				drawingContext.DrawLine(ResourceUtils.LightGrayPen, new Point(x, 0), new Point(x, size.Height));
			}
			for (int i = 0; showY && i < numOfTicksY && numOfTicksY > 1; i++)
			{
				double y = GetPosition(i, numOfTicksY, size.Height);
				drawingContext.DrawLine(ResourceUtils.LightGrayPen, new Point(0, y), new Point(size.Width, y));
			}
		}

		/// <summary>
		/// Centre of the pixel of tick i, so the one-pixel line stays sharp and inside the plot.
		/// </summary>
		private static double GetPosition(int i, int numOfTicks, double length)
		{
			return Math.Round(i * (length - 1) / (numOfTicks - 1)) + 0.5;
		}
	}
}
