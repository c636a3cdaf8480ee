using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;

namespace TACResources.Graph
{
	/// <summary>
	/// Common part of the plot controls: the axis ranges, point size, refresh flag and grid
	/// settings (bound by default to the same-named properties of the DataContext), the grid, the
	/// hit boxes of the drawn items,
	/// and the mouse handling that reports hovering, clicks and lasso selections to the subclass.
	/// </summary>
	public abstract class GraphControlBase<T> : Control
	{
		public static readonly DependencyProperty RangeXProperty = DependencyProperty.Register("RangeX", typeof(GraphRange),
			typeof(GraphControlBase<T>), new FrameworkPropertyMetadata(GraphRange.Default, FrameworkPropertyMetadataOptions.AffectsRender));
		public static readonly DependencyProperty RangeYProperty = DependencyProperty.Register("RangeY", typeof(GraphRange),
			typeof(GraphControlBase<T>), new FrameworkPropertyMetadata(GraphRange.Default, FrameworkPropertyMetadataOptions.AffectsRender));
		public static readonly DependencyProperty LabelSizeProperty = DependencyProperty.Register("LabelSize", typeof(int),
			typeof(GraphControlBase<T>), new FrameworkPropertyMetadata(10, FrameworkPropertyMetadataOptions.AffectsRender));
		public static readonly DependencyProperty RefreshFlagProperty = DependencyProperty.Register("RefreshFlag", typeof(int),
			typeof(GraphControlBase<T>), new FrameworkPropertyMetadata(0, FrameworkPropertyMetadataOptions.AffectsRender));
		public static readonly DependencyProperty ShowGridXProperty = DependencyProperty.Register("ShowGridX", typeof(bool),
			typeof(GraphControlBase<T>), new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.AffectsRender));
		public static readonly DependencyProperty ShowGridYProperty = DependencyProperty.Register("ShowGridY", typeof(bool),
			typeof(GraphControlBase<T>), new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.AffectsRender));
		public static readonly DependencyProperty NumOfTicksXProperty = DependencyProperty.Register("NumOfTicksX", typeof(int),
			typeof(GraphControlBase<T>), new FrameworkPropertyMetadata(5, FrameworkPropertyMetadataOptions.AffectsRender));
		public static readonly DependencyProperty NumOfTicksYProperty = DependencyProperty.Register("NumOfTicksY", typeof(int),
			typeof(GraphControlBase<T>), new FrameworkPropertyMetadata(5, FrameworkPropertyMetadataOptions.AffectsRender));

		private static readonly Pen _lassoPen = CreateLassoPen();

		/// <summary>
		/// Drawn item, its hit box and its centre, filled by the subclass while it draws.
		/// </summary>
		protected readonly List<Tuple<T, System.Drawing.Rectangle, System.Drawing.Point>> _locations =
			new List<Tuple<T, System.Drawing.Rectangle, System.Drawing.Point>>();

		/// <summary>
		/// Child visual over the graph that shows the lasso, so moving it does not redraw the data.
		/// </summary>
		private readonly DrawingVisual _lassoVisual = new DrawingVisual();
		private Point? _dragStart;
		private List<Point> _lasso;

		protected GraphControlBase()
		{
			SetBinding(RangeXProperty, new Binding("RangeX"));
			SetBinding(RangeYProperty, new Binding("RangeY"));
			SetBinding(LabelSizeProperty, new Binding("LabelSize"));
			SetBinding(RefreshFlagProperty, new Binding("RefreshFlag"));
			SetBinding(ShowGridXProperty, new Binding("ShowGridX"));
			SetBinding(ShowGridYProperty, new Binding("ShowGridY"));
			SetBinding(NumOfTicksXProperty, new Binding("NumOfTicksX"));
			SetBinding(NumOfTicksYProperty, new Binding("NumOfTicksY"));
			DataContextChanged += (s, e) => InvalidateVisual();
			AddVisualChild(_lassoVisual);
		}

		#region Properties

		public GraphRange RangeX
		{
			get { return (GraphRange)GetValue(RangeXProperty); }
			set { SetValue(RangeXProperty, value); }
		}

		public GraphRange RangeY
		{
			get { return (GraphRange)GetValue(RangeYProperty); }
			set { SetValue(RangeYProperty, value); }
		}

		/// <summary>
		/// Size in pixels of a data point.
		/// </summary>
		public int LabelSize
		{
			get { return (int)GetValue(LabelSizeProperty); }
			set { SetValue(LabelSizeProperty, value); }
		}

		/// <summary>
		/// Any change redraws the graph.
		/// </summary>
		public int RefreshFlag
		{
			get { return (int)GetValue(RefreshFlagProperty); }
			set { SetValue(RefreshFlagProperty, value); }
		}

		#endregion

		#region Rendering

		/// <summary>
		/// Draws the data into an image of the given pixel size.
		/// </summary>
		protected abstract ImageSource RenderImage(int width, int height);

		/// <summary>
		/// Draws the grid and over it the data; the lasso is drawn by its own child visual on top.
		/// </summary>
		protected override void OnRender(DrawingContext drawingContext)
		{
			// A transparent fill makes the whole area receive mouse input.
			drawingContext.DrawRectangle(Brushes.Transparent, null, new Rect(0, 0, ActualWidth, ActualHeight));

			int width = (int)ActualWidth;
			int height = (int)ActualHeight;
			_locations.Clear();
			if (width <= 0 || height <= 0)
				return;

			GraphGrid.Draw(drawingContext, new Size(width, height), (bool)GetValue(ShowGridXProperty), (int)GetValue(NumOfTicksXProperty),
				(bool)GetValue(ShowGridYProperty), (int)GetValue(NumOfTicksYProperty));
			ImageSource image = RenderImage(width, height);
			drawingContext.DrawImage(image, new Rect(0, 0, image.Width, image.Height));
		}

		protected override int VisualChildrenCount
		{
			get { return base.VisualChildrenCount + 1; }
		}

		protected override Visual GetVisualChild(int index)
		{
			return index < base.VisualChildrenCount ? base.GetVisualChild(index) : _lassoVisual;
		}

		/// <summary>
		/// Control's layout casts its first visual child to UIElement; without a template that child
		/// is the lasso visual, so only a template child is measured and arranged.
		/// </summary>
		protected override Size MeasureOverride(Size constraint)
		{
			return base.VisualChildrenCount > 0 ? base.MeasureOverride(constraint) : new Size();
		}

		protected override Size ArrangeOverride(Size arrangeBounds)
		{
			return base.VisualChildrenCount > 0 ? base.ArrangeOverride(arrangeBounds) : arrangeBounds;
		}

		/// <summary>
		/// Draws the current lasso, or clears it when there is none.
		/// </summary>
		private void DrawLasso()
		{
			using (DrawingContext context = _lassoVisual.RenderOpen())
			{
				var lasso = _lasso;
				if (lasso == null || lasso.Count < 2)
					return;
				var geometry = new StreamGeometry();
				using (var figure = geometry.Open())
				{
					figure.BeginFigure(lasso[0], false, true);
					figure.PolyLineTo(lasso.Skip(1).ToList(), true, false);
				}
				geometry.Freeze();
				context.DrawGeometry(null, _lassoPen, geometry);
			}
		}

		private static Pen CreateLassoPen()
		{
			var pen = new Pen(Brushes.DimGray, 1) { DashStyle = DashStyles.Dash };
			pen.Freeze();
			return pen;
		}

		#endregion

		#region Hit test

		/// <summary>
		/// Finds the drawn item nearest to the point whose hit box, widened to at least
		/// labelSize, contains it; later-drawn items win ties.
		/// </summary>
		protected bool Find(Point p, int labelSize, out T item)
		{
			item = default(T);
			double best = double.MaxValue;
			bool found = false;
			double reach = Math.Max(labelSize, 4) / 2.0;
			for (int i = _locations.Count - 1; i >= 0; i--)
			{
				var location = _locations[i];
				var r = location.Item2;
				bool inBox = p.X >= r.Left && p.X <= r.Right && p.Y >= r.Top && p.Y <= r.Bottom;
				double dx = p.X - location.Item3.X;
				double dy = p.Y - location.Item3.Y;
				double distance = Math.Sqrt(dx * dx + dy * dy);
				if ((inBox || distance <= reach) && distance < best)
				{
					best = distance;
					item = location.Item1;
					found = true;
				}
			}
			return found;
		}

		/// <summary>
		/// Ray-casting test of a point against the closed lasso polygon.
		/// </summary>
		private static bool IsInside(List<Point> polygon, System.Drawing.Point p)
		{
			bool inside = false;
			for (int i = 0, j = polygon.Count - 1; i < polygon.Count; j = i++)
			{
				Point a = polygon[i], b = polygon[j];
				if ((a.Y > p.Y) != (b.Y > p.Y) && p.X < (b.X - a.X) * (p.Y - a.Y) / (b.Y - a.Y) + a.X)
					inside = !inside;
			}
			return inside;
		}

		#endregion

		#region Mouse

		/// <summary>
		/// Called when a click hits a drawn item.
		/// </summary>
		protected virtual void OnItemClicked(T item)
		{
		}

		/// <summary>
		/// Called when the mouse moves far enough with the left button down to start a lasso.
		/// </summary>
		protected virtual void OnDragStart()
		{
		}

		/// <summary>
		/// Called when the mouse moves over the graph without drawing a lasso.
		/// </summary>
		protected virtual void OnGraphMouseMove(MouseEventArgs e)
		{
		}

		/// <summary>
		/// Called with the distinct items whose centres lie inside the finished lasso.
		/// </summary>
		protected virtual void OnLassoCompleted(List<T> lassoItems)
		{
		}

		protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
		{
			base.OnMouseLeftButtonDown(e);
			_dragStart = e.GetPosition(this);
			_lasso = null;
			CaptureMouse();
		}

		protected override void OnMouseMove(MouseEventArgs e)
		{
			base.OnMouseMove(e);
			var p = e.GetPosition(this);
			if (_dragStart != null && e.LeftButton == MouseButtonState.Pressed)
			{
				if (_lasso == null)
				{
					var start = _dragStart.Value;
					if (Math.Abs(p.X - start.X) < SystemParameters.MinimumHorizontalDragDistance &&
						Math.Abs(p.Y - start.Y) < SystemParameters.MinimumVerticalDragDistance)
						return;
					_lasso = new List<Point> { start };
					OnDragStart();
				}
				_lasso.Add(p);
				DrawLasso();
				return;
			}
			OnGraphMouseMove(e);
		}

		protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
		{
			base.OnMouseLeftButtonUp(e);
			if (_dragStart == null)
				return;

			var lasso = _lasso;
			_dragStart = null;
			_lasso = null;
			ReleaseMouseCapture();

			if (lasso != null)
			{
				DrawLasso();
				if (lasso.Count > 2)
				{
					var items = _locations.Where(l => IsInside(lasso, l.Item3)).Select(l => l.Item1).Distinct().ToList();
					OnLassoCompleted(items);
				}
				return;
			}

			T item;
			if (Find(e.GetPosition(this), LabelSize, out item))
				OnItemClicked(item);
		}

		/// <summary>
		/// Losing the mouse in the middle of a lasso cancels it.
		/// </summary>
		protected override void OnLostMouseCapture(MouseEventArgs e)
		{
			base.OnLostMouseCapture(e);
			if (_dragStart == null)
				return;
			_dragStart = null;
			if (_lasso != null)
			{
				_lasso = null;
				DrawLasso();
			}
		}

		#endregion
	}
}
