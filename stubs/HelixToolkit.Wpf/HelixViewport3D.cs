// Replacement for the outside library HelixToolkit.Wpf: HelixViewport3D, written from the callers
// (src/AltSplice/Splicing3DLineGraph/Splicing3DLineGraphView.xaml and .xaml.cs).
using System;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Media3D;

namespace HelixToolkit.Wpf
{
	/// <summary>
	/// A WPF Viewport3D with a perspective camera (Z up) that shows the Visual3D items of
	/// ItemsSource. The mouse turns the camera about the point it looks at (RotateGesture), moves it
	/// sideways (PanGesture) and the wheel zooms; BillboardTextVisual3D items are drawn as screen
	/// text over the scene.
	/// </summary>
	public class HelixViewport3D : ItemsControl
	{
		private readonly Viewport3D _viewport = new Viewport3D();
		private readonly PerspectiveCamera _camera = new PerspectiveCamera(new Point3D(2, 16, 20), new Vector3D(-2, -16, -20), new Vector3D(0, 0, 1), 45);
		private readonly Canvas _labels = new Canvas { IsHitTestVisible = false };
		private readonly Grid _root = new Grid { Background = Brushes.Transparent, ClipToBounds = true };
		private Point _lastPosition;
		private bool _rotating;
		private bool _panning;

		public HelixViewport3D()
		{
			// No template: the control shows its own grid holding the viewport and the label layer.
			Template = null;
			_viewport.Camera = _camera;
			_root.Children.Add(_viewport);
			_root.Children.Add(_labels);
			AddVisualChild(_root);
			_camera.Changed += (s, e) => UpdateLabels();
			_root.SizeChanged += (s, e) => UpdateLabels();
		}

		public MouseGesture RotateGesture { get; set; } = new MouseGesture(MouseAction.RightClick);
		public MouseGesture PanGesture { get; set; } = new MouseGesture(MouseAction.RightClick, ModifierKeys.Shift);
		public Cursor RotateCursor { get; set; } = Cursors.SizeAll;

		/// <summary>
		/// The visuals of the scene: the items of ItemsSource or Items.
		/// </summary>
		public Visual3DCollection Children
		{
			get { return _viewport.Children; }
		}

		/// <summary>
		/// Moves the camera along its current look direction so the sphere around bounds fills the
		/// view, over animationTime milliseconds when that is positive.
		/// </summary>
		public void ZoomExtents(Rect3D bounds, double animationTime)
		{
			if (bounds.IsEmpty)
				return;
			var center = new Point3D(bounds.X + bounds.SizeX / 2, bounds.Y + bounds.SizeY / 2, bounds.Z + bounds.SizeZ / 2);
			double radius = new Vector3D(bounds.SizeX, bounds.SizeY, bounds.SizeZ).Length / 2;
			double distance = radius / Math.Sin(_camera.FieldOfView / 2 * Math.PI / 180);
			var direction = _camera.LookDirection;
			direction.Normalize();
			var look = direction * distance;
			var oldPosition = _camera.Position;
			var oldLook = _camera.LookDirection;
			_camera.Position = center - look;
			_camera.LookDirection = look;
			if (animationTime > 0)
			{
				// The final values are set first; the animation stops at its end and leaves them.
				var duration = TimeSpan.FromMilliseconds(animationTime);
				_camera.BeginAnimation(ProjectionCamera.PositionProperty, new Point3DAnimation(oldPosition, center - look, duration) { FillBehavior = FillBehavior.Stop });
				_camera.BeginAnimation(ProjectionCamera.LookDirectionProperty, new Vector3DAnimation(oldLook, look, duration) { FillBehavior = FillBehavior.Stop });
			}
		}

		protected override int VisualChildrenCount
		{
			get { return 1; }
		}

		protected override Visual GetVisualChild(int index)
		{
			return _root;
		}

		protected override void OnItemsChanged(NotifyCollectionChangedEventArgs e)
		{
			base.OnItemsChanged(e);
			_viewport.Children.Clear();
			_labels.Children.Clear();
			foreach (var item in Items)
			{
				var visual = item as Visual3D;
				if (visual == null)
					continue;
				_viewport.Children.Add(visual);
				var text = visual as BillboardTextVisual3D;
				if (text != null)
					_labels.Children.Add(new TextBlock { Text = text.Text, Foreground = text.Foreground, FontSize = text.FontSize, Tag = text });
			}
			UpdateLabels();
		}

		protected override void OnMouseDown(MouseButtonEventArgs e)
		{
			base.OnMouseDown(e);
			_rotating = Matches(RotateGesture, e.ChangedButton);
			_panning = !_rotating && Matches(PanGesture, e.ChangedButton);
			if (_rotating || _panning)
			{
				_lastPosition = e.GetPosition(this);
				CaptureMouse();
				if (_rotating)
					Cursor = RotateCursor;
			}
		}

		protected override void OnMouseMove(MouseEventArgs e)
		{
			base.OnMouseMove(e);
			if (!_rotating && !_panning)
				return;
			var position = e.GetPosition(this);
			var delta = position - _lastPosition;
			_lastPosition = position;
			if (_rotating)
				Rotate(delta);
			else
				Pan(delta);
		}

		protected override void OnMouseUp(MouseButtonEventArgs e)
		{
			base.OnMouseUp(e);
			if (_rotating || _panning)
			{
				_rotating = _panning = false;
				ClearValue(CursorProperty);
				ReleaseMouseCapture();
			}
		}

		protected override void OnMouseWheel(MouseWheelEventArgs e)
		{
			base.OnMouseWheel(e);
			// Each notch moves the camera a tenth of the way to (or away from) its target.
			double factor = e.Delta > 0 ? 0.9 : 1 / 0.9;
			var target = _camera.Position + _camera.LookDirection;
			_camera.LookDirection *= factor;
			_camera.Position = target - _camera.LookDirection;
			e.Handled = true;
		}

		private bool Matches(MouseGesture gesture, MouseButton button)
		{
			if (gesture == null || gesture.Modifiers != Keyboard.Modifiers)
				return false;
			switch (gesture.MouseAction)
			{
				case MouseAction.LeftClick: return button == MouseButton.Left;
				case MouseAction.RightClick: return button == MouseButton.Right;
				case MouseAction.MiddleClick: return button == MouseButton.Middle;
				default: return false;
			}
		}

		/// <summary>
		/// Turns the camera about its target: horizontal moves about the up axis, vertical moves
		/// about the camera's right axis, half a degree per pixel.
		/// </summary>
		private void Rotate(Vector delta)
		{
			var look = _camera.LookDirection;
			var target = _camera.Position + look;
			var right = Vector3D.CrossProduct(look, _camera.UpDirection);
			right.Normalize();
			var rotation = new Matrix3D();
			rotation.Rotate(new Quaternion(_camera.UpDirection, -delta.X * 0.5));
			rotation.Rotate(new Quaternion(right, -delta.Y * 0.5));
			look = rotation.Transform(look);
			_camera.LookDirection = look;
			_camera.Position = target - look;
		}

		/// <summary>
		/// Moves the camera in its view plane so the scene follows the mouse at the target depth.
		/// </summary>
		private void Pan(Vector delta)
		{
			var look = _camera.LookDirection;
			var right = Vector3D.CrossProduct(look, _camera.UpDirection);
			right.Normalize();
			var up = Vector3D.CrossProduct(right, look);
			up.Normalize();
			double height = ActualHeight > 0 ? ActualHeight : 1;
			double unitsPerPixel = 2 * look.Length * Math.Tan(_camera.FieldOfView / 2 * Math.PI / 180) / height;
			_camera.Position += (-delta.X * right + delta.Y * up) * unitsPerPixel;
		}

		/// <summary>
		/// Centres each label's text on the screen point of its 3D position.
		/// </summary>
		private void UpdateLabels()
		{
			foreach (TextBlock block in _labels.Children)
			{
				var text = (BillboardTextVisual3D)block.Tag;
				var transform = text.TransformToAncestor(_viewport);
				Point point;
				if (transform == null || !transform.TryTransform(text.Position, out point))
				{
					block.Visibility = Visibility.Hidden;
					continue;
				}
				block.Visibility = Visibility.Visible;
				block.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
				Canvas.SetLeft(block, point.X - block.DesiredSize.Width / 2);
				Canvas.SetTop(block, point.Y - block.DesiredSize.Height / 2);
			}
		}
	}
}
