using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using HelixToolkit.Wpf;
using TACResources.Graph;

namespace TACViewerLibrary.Graph.PCA
{
	/// <summary>
	/// 3D scatter of the points of a <see cref="PCAControlVM"/> (its DataContext): a sphere per point
	/// in its ColorMap colour, selected points larger and labelled, and the three axes with their
	/// labels. Rebuilt whenever the view model's PCA or RefreshFlag changes.
	/// </summary>
	public class PCA3DControl : UserControl
	{
		// The points are scaled so the largest coordinate lies at this distance from the origin.
		private const double AxisLength = 10;
		private const double Radius = 0.2;
		private const double SelectedRadius = 0.35;

		// A left drag turns the plot, so the right button is left to the context menu.
		private readonly HelixViewport3D _viewport = new HelixViewport3D
		{
			RotateGesture = new MouseGesture(MouseAction.LeftClick),
			PanGesture = new MouseGesture(MouseAction.LeftClick, ModifierKeys.Shift),
		};
		private PCAControlVM _vm;

		public PCA3DControl()
		{
			Content = _viewport;
			DataContextChanged += (s, e) => Attach(e.NewValue as PCAControlVM);
			Rebuild();
			double size = AxisLength * 1.2;
			_viewport.ZoomExtents(new Rect3D(-size, -size, -size, 2 * size, 2 * size, 2 * size), 0);
		}

		private void Attach(PCAControlVM vm)
		{
			if (_vm != null)
			{
				_vm.PropertyChanged -= OnPropertyChanged;
			}
			_vm = vm;
			if (_vm != null)
			{
				_vm.PropertyChanged += OnPropertyChanged;
			}
			Rebuild();
		}

		private void OnPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (e.PropertyName == nameof(PCAControlVM.RefreshFlag) || e.PropertyName == nameof(PCAControlVM.PCA))
			{
				Rebuild();
			}
		}

		private void Rebuild()
		{
			var items = new List<Visual3D> { new DefaultLights() };
			var pca = _vm == null ? null : _vm.PCA;
			if (pca != null && _vm.ColorMap != null)
			{
				AddAxes(items, pca.XLabel, pca.YLabel, pca.ZLabel);
				var values = pca.Values;
				double max = 0;
				foreach (float value in values)
				{
					max = Math.Max(max, Math.Abs(value));
				}
				double scale = max > 0 ? AxisLength / max : 1;

				// Points of one colour share one mesh, so large plots stay light.
				var meshes = new Dictionary<Color, MeshBuilder>();
				for (int i = 0; i < pca.Count; i++)
				{
					var center = new Point3D(values[i, 0] * scale, values[i, 1] * scale, values[i, 2] * scale);
					bool selected = _vm.SelectionMap != null && _vm.SelectionMap[i];
					MeshBuilder mesh;
					if (!meshes.TryGetValue(_vm.ColorMap[i], out mesh))
					{
						mesh = new MeshBuilder(false, false);
						meshes[_vm.ColorMap[i]] = mesh;
					}
					mesh.AddSphere(center, selected ? SelectedRadius : Radius);
					if (selected && _vm.LabelMap != null)
					{
						items.Add(new BillboardTextVisual3D { Text = _vm.LabelMap[i], FontSize = 11, Position = center + new Vector3D(0, 0, SelectedRadius * 2) });
					}
				}
				items.AddRange(meshes.Select(m => new ModelVisual3D { Content = new GeometryModel3D(m.Value.ToMesh(true), new DiffuseMaterial(new SolidColorBrush(m.Key))) }));
			}
			_viewport.ItemsSource = items;
		}

		/// <summary>
		/// Thin grey bars along x, y and z through the origin, each labelled past its positive end.
		/// </summary>
		private static void AddAxes(List<Visual3D> items, string xLabel, string yLabel, string zLabel)
		{
			const double thickness = 0.03;
			var mesh = new MeshBuilder(false, false);
			mesh.AddBox(new Rect3D(-AxisLength, -thickness / 2, -thickness / 2, 2 * AxisLength, thickness, thickness));
			mesh.AddBox(new Rect3D(-thickness / 2, -AxisLength, -thickness / 2, thickness, 2 * AxisLength, thickness));
			mesh.AddBox(new Rect3D(-thickness / 2, -thickness / 2, -AxisLength, thickness, thickness, 2 * AxisLength));
			items.Add(new ModelVisual3D { Content = new GeometryModel3D(mesh.ToMesh(true), new DiffuseMaterial(Brushes.Gray)) });
			double end = AxisLength * 1.1;
			items.Add(new BillboardTextVisual3D { Text = xLabel, Position = new Point3D(end, 0, 0) });
			items.Add(new BillboardTextVisual3D { Text = yLabel, Position = new Point3D(0, end, 0) });
			items.Add(new BillboardTextVisual3D { Text = zLabel, Position = new Point3D(0, 0, end) });
		}
	}
}
