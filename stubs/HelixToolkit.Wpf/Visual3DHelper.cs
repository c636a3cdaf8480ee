// Replacement for the outside library HelixToolkit.Wpf: Visual3DHelper, written from the callers
// (src/AltSplice/Splicing3DLineGraph/Splicing3DLineGraphView.xaml.cs).
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace HelixToolkit.Wpf
{
	/// <summary>
	/// Helpers over WPF's Visual3D tree.
	/// </summary>
	public static class Visual3DHelper
	{
		/// <summary>
		/// The union of the bounds of the visuals' models and their children, each in the space
		/// of the collection's owner (after the visual's own Transform). Empty when nothing has
		/// geometry.
		/// </summary>
		public static Rect3D FindBounds(Visual3DCollection children)
		{
			var bounds = Rect3D.Empty;
			foreach (var visual in children)
			{
				var b = VisualTreeHelper.GetContentBounds(visual);
				b.Union(VisualTreeHelper.GetDescendantBounds(visual));
				if (!b.IsEmpty && visual.Transform != null)
					b = visual.Transform.TransformBounds(b);
				bounds.Union(b);
			}
			return bounds;
		}
	}
}
