// Replacement for the outside library HelixToolkit.Wpf: DefaultLights, written from the callers
// (src/AltSplice/Splicing3DLineGraph/Splicing3DLineGraphView.xaml.cs).
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace HelixToolkit.Wpf
{
	/// <summary>
	/// A soft ambient light with three directional lights from the front, the left and below, so
	/// every side of a model is lit.
	/// </summary>
	public class DefaultLights : ModelVisual3D
	{
		public DefaultLights()
		{
			var lights = new Model3DGroup();
			lights.Children.Add(new AmbientLight(Color.FromRgb(80, 80, 80)));
			lights.Children.Add(new DirectionalLight(Color.FromRgb(180, 180, 180), new Vector3D(-1, -1, -1)));
			lights.Children.Add(new DirectionalLight(Color.FromRgb(120, 120, 120), new Vector3D(1, -1, -0.1)));
			lights.Children.Add(new DirectionalLight(Color.FromRgb(60, 60, 60), new Vector3D(0.1, 1, 1)));
			Content = lights;
		}
	}
}
