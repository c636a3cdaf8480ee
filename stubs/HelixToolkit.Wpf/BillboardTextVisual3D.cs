// Replacement for the outside library HelixToolkit.Wpf: BillboardTextVisual3D, written from the
// callers (src/AltSplice/Splicing3DLineGraph/Splicing3DLineGraphView.xaml.cs).
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace HelixToolkit.Wpf
{
	/// <summary>
	/// A text label anchored at a 3D point that always faces the viewer at a fixed pixel size.
	/// It holds no geometry: the HelixViewport3D showing it draws the text centred on the
	/// projected Position.
	/// </summary>
	public class BillboardTextVisual3D : ModelVisual3D
	{
		public string Text { get; set; }
		public Brush Foreground { get; set; } = Brushes.Black;
		public double FontSize { get; set; } = 12;
		public Point3D Position { get; set; }
	}
}
