// Replacement for the outside library WriteableBitmapEx (BitmapFactory): only the members the project calls
// (ChromosomeControl, ColumnDendrogramControl, GeneDendrogramControl), written from the callers.
namespace System.Windows.Media.Imaging
{
	/// <summary>
	/// Creates the bitmaps the drawing extensions write to.
	/// </summary>
	public static class BitmapFactory
	{
		/// <summary>
		/// A transparent 96 dpi bitmap in premultiplied BGRA, the format ConvertColor produces.
		/// </summary>
		public static WriteableBitmap New(int pixelWidth, int pixelHeight)
		{
			return new WriteableBitmap(Math.Max(1, pixelWidth), Math.Max(1, pixelHeight), 96, 96, PixelFormats.Pbgra32, null);
		}
	}
}
