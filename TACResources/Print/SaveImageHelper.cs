using System;
using System.IO;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Microsoft.Win32;

namespace TACResources.Print
{
	/// <summary>
	/// Renders an element on a white background and saves it as png, jpg, bmp, tif or gif.
	/// </summary>
	public static class SaveImageHelper
	{
		private const string AllFilter = "PNG image|*.png|JPEG image|*.jpg;*.jpeg|Bitmap image|*.bmp|TIFF image|*.tif;*.tiff|GIF image|*.gif";

		/// <summary>
		/// Asks for a file name and saves the element there. A known format ("png", "jpg",
		/// "jpeg", "bmp", "tif", "tiff", "gif") limits the dialog to it; otherwise the extension
		/// of the chosen file decides. The image is extraWidth and extraHeight pixels larger than
		/// the element, the extra space white.
		/// </summary>
		public static void SaveImage(FrameworkElement element, string format, int extraWidth = 0, int extraHeight = 0)
		{
			string extension = Normalize(format);
			var dialog = new SaveFileDialog
			{
				FileName = "image",
				Filter = extension == null ? AllFilter : extension.ToUpperInvariant() + " image|*." + extension,
				DefaultExt = extension ?? "png",
				AddExtension = true
			};
			if (dialog.ShowDialog() != true)
				return;

			BitmapEncoder encoder = CreateEncoder(Normalize(Path.GetExtension(dialog.FileName).TrimStart('.')) ?? extension ?? "png");
			encoder.Frames.Add(BitmapFrame.Create(GetBitmapSource(element, 96, extraWidth, extraHeight)));
			try
			{
				using (var stream = File.Create(dialog.FileName))
					encoder.Save(stream);
			}
			catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
			{
				MessageBox.Show(string.Format(MessageResource.SaveImageFailed, e.Message), "Save Image", MessageBoxButton.OK, MessageBoxImage.Error);
			}
		}

		/// <summary>
		/// Renders the element at the given resolution onto a white background that is extraWidth
		/// and extraHeight device-independent pixels larger than the element.
		/// </summary>
		public static BitmapSource GetBitmapSource(FrameworkElement element, int dpi, int extraWidth, int extraHeight)
		{
			double width = element.ActualWidth + extraWidth;
			double height = element.ActualHeight + extraHeight;
			int pixelWidth = Math.Max(1, (int)Math.Ceiling(width * dpi / 96.0));
			int pixelHeight = Math.Max(1, (int)Math.Ceiling(height * dpi / 96.0));

			var visual = new DrawingVisual();
			using (DrawingContext context = visual.RenderOpen())
			{
				context.DrawRectangle(Brushes.White, null, new Rect(0, 0, width, height));
				if (element.ActualWidth > 0 && element.ActualHeight > 0)
					context.DrawRectangle(new VisualBrush(element), null, new Rect(0, 0, element.ActualWidth, element.ActualHeight));
			}

			var bitmap = new RenderTargetBitmap(pixelWidth, pixelHeight, dpi, dpi, PixelFormats.Pbgra32);
			bitmap.Render(visual);
			bitmap.Freeze();
			return bitmap;
		}

		/// <summary>
		/// The file extension for a format name, or null when it is not one of the known formats.
		/// </summary>
		private static string Normalize(string format)
		{
			switch ((format ?? string.Empty).ToLowerInvariant())
			{
				case "png": return "png";
				case "jpg":
				case "jpeg": return "jpg";
				case "bmp": return "bmp";
				case "tif":
				case "tiff": return "tif";
				case "gif": return "gif";
				default: return null;
			}
		}

		private static BitmapEncoder CreateEncoder(string extension)
		{
			switch (extension)
			{
				case "jpg": return new JpegBitmapEncoder();
				case "bmp": return new BmpBitmapEncoder();
				case "tif": return new TiffBitmapEncoder();
				case "gif": return new GifBitmapEncoder();
				default: return new PngBitmapEncoder();
			}
		}
	}
}
