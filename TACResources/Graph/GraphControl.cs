using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace TACResources.Graph
{
	/// <summary>
	/// Plot control that draws its points into a WriteableBitmap. Colours are Pbgra32 ints
	/// (premultiplied 0xAARRGGBB, as WriteableBitmapEx's ConvertColor gives them).
	/// </summary>
	public abstract class GraphControl<T> : GraphControlBase<T>
	{
		/// <summary>
		/// Border colour value that means "no border".
		/// </summary>
		private const int NoBorder = -1;
		private const int SelectionRingWidth = 2;
		private static readonly int _selectionColor = Colors.DeepSkyBlue.ConvertColor();

		/// <summary>
		/// Draws the graph into the locked bitmap of the given size.
		/// </summary>
		protected abstract void OnDraw(WriteableBitmap bitmap, int width, int height);

		protected override ImageSource RenderImage(int width, int height)
		{
			var bitmap = new WriteableBitmap(width, height, 96, 96, PixelFormats.Pbgra32, null);
			bitmap.Lock();
			try
			{
				OnDraw(bitmap, width, height);
				bitmap.AddDirtyRect(new Int32Rect(0, 0, width, height));
			}
			finally
			{
				bitmap.Unlock();
			}
			bitmap.Freeze();
			return bitmap;
		}

		/// <summary>
		/// Maps a data value to a pixel: xMin goes to the left edge and yMax to the top edge,
		/// scaled by pixels per data unit. For example x 2.5 with xMin 0 and xScale 40 gives X 100.
		/// </summary>
		protected System.Drawing.Point GetPoint(float x, float y, double yMin, double yMax, double xMin, double xMax, double xScale, double yScale)
		{
			return new System.Drawing.Point(ToPixel((x - xMin) * xScale), ToPixel((yMax - y) * yScale));
		}

		/// <summary>
		/// Rounds a pixel position, clamped so far-off values cannot overflow.
		/// </summary>
		private static int ToPixel(double value)
		{
			return (int)Math.Round(Math.Max(-1e6, Math.Min(1e6, value)));
		}

		#region Drawing

		/// <summary>
		/// Fills a point of the given shape in the rectangle and draws its one-pixel border unless
		/// the border colour is -1. A bar is the middle third of the rectangle's height.
		/// </summary>
		protected void DrawDataPoint(WriteableBitmap bitmap, System.Drawing.Rectangle rect, int fillColor, int borderColor, GraphShape shape)
		{
			if (shape == GraphShape.Bar)
				rect = new System.Drawing.Rectangle(rect.X, rect.Y + rect.Height / 3, rect.Width, Math.Max(1, rect.Height / 3));

			double cx = rect.X + rect.Width / 2.0, cy = rect.Y + rect.Height / 2.0;
			double rx = rect.Width / 2.0, ry = rect.Height / 2.0;
			for (int y = rect.Top; y < rect.Bottom; y++)
			{
				for (int x = rect.Left; x < rect.Right; x++)
				{
					bool edge;
					if (shape == GraphShape.Round)
					{
						double dx = x + 0.5 - cx, dy = y + 0.5 - cy;
						if (dx * dx / (rx * rx) + dy * dy / (ry * ry) > 1)
							continue;
						edge = rx <= 1 || ry <= 1 || dx * dx / ((rx - 1) * (rx - 1)) + dy * dy / ((ry - 1) * (ry - 1)) > 1;
					}
					else
					{
						edge = x == rect.Left || y == rect.Top || x == rect.Right - 1 || y == rect.Bottom - 1;
					}
					BlendPixel(bitmap, x, y, edge && borderColor != NoBorder ? borderColor : fillColor);
				}
			}
		}

		/// <summary>
		/// Draws the selection ring around a point, 3 pixels outside a point of labelSize.
		/// </summary>
		protected void DrawSelectionPoint(WriteableBitmap bitmap, System.Drawing.Point point, int labelSize)
		{
			double outer = labelSize / 2.0 + 3;
			double inner = outer - SelectionRingWidth;
			int r = (int)Math.Ceiling(outer);
			for (int y = point.Y - r; y <= point.Y + r; y++)
			{
				for (int x = point.X - r; x <= point.X + r; x++)
				{
					double dx = x + 0.5 - point.X, dy = y + 0.5 - point.Y;
					double d = Math.Sqrt(dx * dx + dy * dy);
					if (d <= outer && d >= inner)
						BlendPixel(bitmap, x, y, _selectionColor);
				}
			}
		}

		/// <summary>
		/// Draws a premultiplied colour over the pixel; pixels outside the bitmap are skipped.
		/// The bitmap must be locked.
		/// </summary>
		private static void BlendPixel(WriteableBitmap bitmap, int x, int y, int color)
		{
			if (x < 0 || y < 0 || x >= bitmap.PixelWidth || y >= bitmap.PixelHeight)
				return;

			IntPtr address = bitmap.BackBuffer + y * bitmap.BackBufferStride + x * 4;
			int alpha = (color >> 24) & 0xFF;
			if (alpha != 0xFF)
			{
				int dst = Marshal.ReadInt32(address);
				int result = 0;
				// Premultiplied "over": each channel is src + dst * (1 - srcAlpha).
				for (int shift = 0; shift < 32; shift += 8)
				{
					int channel = ((color >> shift) & 0xFF) + ((dst >> shift) & 0xFF) * (255 - alpha) / 255;
					result |= Math.Min(channel, 255) << shift;
				}
				color = result;
			}
			Marshal.WriteInt32(address, color);
		}

		#endregion
	}
}
