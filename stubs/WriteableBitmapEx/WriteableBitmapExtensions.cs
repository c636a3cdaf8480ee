// Replacement for the outside library WriteableBitmapEx (extension methods on WriteableBitmap and Color): only the
// members the project calls (ChromosomeControl, ColumnDendrogramControl, GeneDendrogramControl, ScatterPlotControl, TACResources GraphControl),
// written from the callers. Pixels are written straight to the back buffer; coordinates outside the bitmap are clipped.
using System.Runtime.InteropServices;

namespace System.Windows.Media.Imaging
{
	/// <summary>
	/// Drawing on a WriteableBitmap's back buffer with colours as premultiplied ARGB ints.
	/// </summary>
	public static class WriteableBitmapExtensions
	{
		#region Context

		/// <summary>
		/// Locks the back buffer until the returned object is disposed, so a run of drawing calls shares one lock.
		/// </summary>
		public static IDisposable LockBitmapContext(this WriteableBitmap bmp)
		{
			bmp.Lock();
			return new BitmapContext(bmp);
		}

		/// <summary>
		/// Ends a LockBitmapContext that was not disposed: marks the whole bitmap changed and unlocks it.
		/// </summary>
		public static void ReleaseBitmapContext(this WriteableBitmap bmp)
		{
			bmp.AddDirtyRect(new Int32Rect(0, 0, bmp.PixelWidth, bmp.PixelHeight));
			bmp.Unlock();
		}

		private sealed class BitmapContext : IDisposable
		{
			private WriteableBitmap _bitmap;

			public BitmapContext(WriteableBitmap bitmap)
			{
				_bitmap = bitmap;
			}

			public void Dispose()
			{
				if (_bitmap != null)
				{
					_bitmap.ReleaseBitmapContext();
					_bitmap = null;
				}
			}
		}

		#endregion

		#region Colour

		/// <summary>
		/// The colour as a premultiplied ARGB int, the pixel value of a Pbgra32 bitmap.
		/// </summary>
		public static int ConvertColor(this Color color)
		{
			int a = color.A;
			return (a << 24) | ((color.R * a / 255) << 16) | ((color.G * a / 255) << 8) | (color.B * a / 255);
		}

		#endregion

		#region Drawing

		/// <summary>
		/// Draws a one-pixel line (Bresenham) from (x1, y1) to (x2, y2), both ends included.
		/// </summary>
		public static void DrawLine(this WriteableBitmap bmp, int x1, int y1, int x2, int y2, int color)
		{
			double cx1 = x1, cy1 = y1, cx2 = x2, cy2 = y2;
			if (!Clip(bmp, ref cx1, ref cy1, ref cx2, ref cy2))
				return;
			x1 = (int)Math.Round(cx1);
			y1 = (int)Math.Round(cy1);
			x2 = (int)Math.Round(cx2);
			y2 = (int)Math.Round(cy2);
			Draw(bmp, (buffer, stride) =>
			{
				int dx = Math.Abs(x2 - x1), dy = -Math.Abs(y2 - y1);
				int sx = x1 < x2 ? 1 : -1, sy = y1 < y2 ? 1 : -1;
				int error = dx + dy;
				while (true)
				{
					SetPixel(bmp, buffer, stride, x1, y1, color);
					if (x1 == x2 && y1 == y2)
						break;
					int e2 = 2 * error;
					if (e2 >= dy)
					{
						error += dy;
						x1 += sx;
					}
					if (e2 <= dx)
					{
						error += dx;
						y1 += sy;
					}
				}
			});
		}

		/// <summary>
		/// Draws the line without antialiasing: the one-pixel lines of the chromosome outline show no steps worth smoothing.
		/// </summary>
		public static void DrawLineAa(this WriteableBitmap bmp, int x1, int y1, int x2, int y2, int color)
		{
			DrawLine(bmp, x1, y1, x2, y2, color);
		}

		/// <summary>
		/// Draws the outline of the rectangle with corners (x1, y1) and (x2, y2).
		/// </summary>
		public static void DrawRectangle(this WriteableBitmap bmp, int x1, int y1, int x2, int y2, int color)
		{
			DrawLine(bmp, x1, y1, x2, y1, color);
			DrawLine(bmp, x1, y2, x2, y2, color);
			DrawLine(bmp, x1, y1, x1, y2, color);
			DrawLine(bmp, x2, y1, x2, y2, color);
		}

		/// <summary>
		/// Fills the rectangle with corners (x1, y1) and (x2, y2), both included.
		/// </summary>
		public static void FillRectangle(this WriteableBitmap bmp, int x1, int y1, int x2, int y2, int color)
		{
			int left = Math.Max(0, Math.Min(x1, x2)), right = Math.Min(bmp.PixelWidth - 1, Math.Max(x1, x2));
			int top = Math.Max(0, Math.Min(y1, y2)), bottom = Math.Min(bmp.PixelHeight - 1, Math.Max(y1, y2));
			Draw(bmp, (buffer, stride) =>
			{
				for (int y = top; y <= bottom; y++)
				{
					for (int x = left; x <= right; x++)
					{
						SetPixel(bmp, buffer, stride, x, y, color);
					}
				}
			});
		}

		/// <summary>
		/// Fills the ellipse centred on (xc, yc) with radii xr and yr.
		/// </summary>
		public static void FillEllipseCentered(this WriteableBitmap bmp, int xc, int yc, int xr, int yr, int color)
		{
			double rx = Math.Max(xr, 0.5), ry = Math.Max(yr, 0.5);
			Draw(bmp, (buffer, stride) =>
			{
				for (int y = yc - yr; y <= yc + yr; y++)
				{
					for (int x = xc - xr; x <= xc + xr; x++)
					{
						double u = (x - xc) / rx, v = (y - yc) / ry;
						if (u * u + v * v <= 1)
							SetPixel(bmp, buffer, stride, x, y, color);
					}
				}
			});
		}

		#endregion

		#region Helpers

		/// <summary>
		/// Runs the drawing with the back buffer locked (nested inside a LockBitmapContext or not) and marks the bitmap changed.
		/// </summary>
		private static void Draw(WriteableBitmap bmp, Action<IntPtr, int> draw)
		{
			bmp.Lock();
			try
			{
				draw(bmp.BackBuffer, bmp.BackBufferStride);
				bmp.AddDirtyRect(new Int32Rect(0, 0, bmp.PixelWidth, bmp.PixelHeight));
			}
			finally
			{
				bmp.Unlock();
			}
		}

		private static void SetPixel(WriteableBitmap bmp, IntPtr buffer, int stride, int x, int y, int color)
		{
			if (x >= 0 && y >= 0 && x < bmp.PixelWidth && y < bmp.PixelHeight)
				Marshal.WriteInt32(buffer, y * stride + x * 4, color);
		}

		/// <summary>
		/// Clips the segment to the bitmap (Liang-Barsky), so lines running far outside it cost nothing; false if none of it is inside.
		/// </summary>
		private static bool Clip(WriteableBitmap bmp, ref double x1, ref double y1, ref double x2, ref double y2)
		{
			double dx = x2 - x1, dy = y2 - y1, t0 = 0, t1 = 1;
			double[] p = { -dx, dx, -dy, dy };
			double[] q = { x1, bmp.PixelWidth - 1 - x1, y1, bmp.PixelHeight - 1 - y1 };
			for (int i = 0; i < 4; i++)
			{
				if (p[i] == 0)
				{
					if (q[i] < 0)
						return false;
					continue;
				}
				double t = q[i] / p[i];
				if (p[i] < 0)
					t0 = Math.Max(t0, t);
				else
					t1 = Math.Min(t1, t);
				if (t0 > t1)
					return false;
			}
			double sx = x1, sy = y1;
			x1 = sx + t0 * dx;
			y1 = sy + t0 * dy;
			x2 = sx + t1 * dx;
			y2 = sy + t1 * dy;
			return true;
		}

		#endregion
	}
}
