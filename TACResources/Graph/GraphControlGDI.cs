/*
 * Lets the subclass draw with GDI+ onto a premultiplied ARGB bitmap, then copies its locked pixels
 * into a frozen WPF image for GraphControlBase to show. The helpers turn WPF colours into GDI+
 * brushes and pens.
 */
using System.Drawing.Imaging;
using PixelFormat = System.Drawing.Imaging.PixelFormat;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace TACResources.Graph
{
	/// <summary>
	/// Plot control that draws its items with System.Drawing into a bitmap shown by WPF.
	/// </summary>
	public abstract class GraphControlGDI<T> : GraphControlBase<T>
	{
		protected static readonly System.Drawing.Color SelectionColor = System.Drawing.Color.DeepSkyBlue;
		protected static readonly System.Drawing.Pen _selectionPen = new System.Drawing.Pen(SelectionColor, 2);

		/// <summary>
		/// Draws the graph with the given GDI+ surface of the given size.
		/// </summary>
		protected abstract void DrawGraphics(System.Drawing.Graphics graphics, int width, int height);

		protected override ImageSource RenderImage(int width, int height)
		{
			var rect = new System.Drawing.Rectangle(0, 0, width, height);
			using (var bitmap = new System.Drawing.Bitmap(width, height, PixelFormat.Format32bppPArgb))
			{
				// The Graphics is disposed before the pixels are locked, so all drawing has
				// reached the bitmap.
				using (var graphics = System.Drawing.Graphics.FromImage(bitmap))
					DrawGraphics(graphics, width, height);

				BitmapData data = bitmap.LockBits(rect, ImageLockMode.ReadOnly, PixelFormat.Format32bppPArgb);
				try
				{
					// Format32bppPArgb stores premultiplied B, G, R, A bytes like Pbgra32, so no
					// conversion is needed; Create copies the buffer, so the image outlives
					// UnlockBits and the bitmap's disposal.
					var source = BitmapSource.Create(width, height, 96, 96, PixelFormats.Pbgra32, null, data.Scan0, data.Stride * height, data.Stride);
					source.Freeze();
					return source;
				}
				finally
				{
					bitmap.UnlockBits(data);
				}
			}
		}

		/// <summary>
		/// The caller owns and must dispose the returned brush.
		/// </summary>
		protected System.Drawing.Brush CreateBrush(Color color)
		{
			return new System.Drawing.SolidBrush(color.ToDrawingColor());
		}

		protected System.Drawing.Pen CreatePen(Color color, int width)
		{
			return new System.Drawing.Pen(color.ToDrawingColor(), width);
		}
	}
}
