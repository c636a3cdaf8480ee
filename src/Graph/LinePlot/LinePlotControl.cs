using System;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using TACResources;
using TACResources.Graph;

namespace TACViewerLibrary.Graph.LinePlot
{
	/// <summary>
	/// Draws the lines (or, for a bar plot, the bars) of the LinePlotVM it sits on, over the Y
	/// range, with x positions spaced as LinePlotXLabelControl places its labels. Points are
	/// LabelSize across; those of selected samples are drawn larger in magenta; clicking a point
	/// selects its sample.
	/// </summary>
	public class LinePlotControl : FrameworkElement
	{
		private const double SideMargin = 20;

		public static readonly DependencyProperty RefreshFlagProperty = DependencyProperty.Register("RefreshFlag", typeof(int), typeof(LinePlotControl),
			new FrameworkPropertyMetadata(0, FrameworkPropertyMetadataOptions.AffectsRender));

		public static readonly DependencyProperty RangeProperty = DependencyProperty.Register("Range", typeof(GraphRange), typeof(LinePlotControl),
			new FrameworkPropertyMetadata(GraphRange.Default, FrameworkPropertyMetadataOptions.AffectsRender));

		public static readonly DependencyProperty LinesProperty = DependencyProperty.Register("Lines", typeof(LineVM[]), typeof(LinePlotControl),
			new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender));

		// The grid setting of the scale dialog redraws the plot.
		public static readonly DependencyProperty ShowGridYProperty = DependencyProperty.Register("ShowGridY", typeof(bool), typeof(LinePlotControl),
			new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.AffectsRender));

		public LinePlotControl()
		{
			SetBinding(ShowGridYProperty, new Binding("ShowGridY"));
			SetBinding(RefreshFlagProperty, new Binding("RefreshFlag"));
			SetBinding(RangeProperty, new Binding("RangeY"));
			SetBinding(LinesProperty, new Binding("Lines"));
		}

		public GraphRange Range
		{
			get { return (GraphRange)GetValue(RangeProperty); }
			set { SetValue(RangeProperty, value); }
		}

		public LineVM[] Lines
		{
			get { return (LineVM[])GetValue(LinesProperty); }
			set { SetValue(LinesProperty, value); }
		}

		private LinePlotVM VM
		{
			get { return DataContext as LinePlotVM; }
		}

		private double PointRadius
		{
			get { return VM.LabelSize / 2.0; }
		}

		/// <summary>
		/// The x of point index k of count points: spread between the side margins, or centred
		/// when there is one.
		/// </summary>
		private double GetX(int k, int count)
		{
			if (count <= 1)
				return RenderSize.Width / 2;
			return SideMargin + k * (RenderSize.Width - 2 * SideMargin) / (count - 1);
		}

		private double GetY(double value)
		{
			var range = Range;
			return (1 - (value - range.Min) / (range.Max - range.Min)) * RenderSize.Height;
		}

		protected override void OnRender(DrawingContext dc)
		{
			dc.DrawRectangle(Brushes.Transparent, null, new Rect(RenderSize));
			var vm = VM;
			var lines = Lines;
			var range = Range;
			if (vm == null || lines == null || lines.Length == 0 || !(range.Max > range.Min))
				return;

			dc.PushClip(new RectangleGeometry(new Rect(RenderSize)));
			GraphGrid.Draw(dc, RenderSize, false, 0, vm.ShowGridY, vm.NumOfTicksY);

			bool bars = vm.GraphType == GraphType.BarPlot;
			int count = lines[0].Data.Length;
			// The X grid stands on the x positions, on every step-th one so that at most
			// NumOfTicksX lines are drawn (all of them when there are no more).
			if (vm.ShowGridX && vm.NumOfTicksX > 1)
			{
				int step = Math.Max(1, (int)Math.Ceiling((count - 1) / (double)(vm.NumOfTicksX - 1)));
				for (int k = 0; k < count; k += step)
				{
					double x = Math.Round(GetX(k, count)) + 0.5;
					dc.DrawLine(ResourceUtils.LightGrayPen, new Point(x, 0), new Point(x, RenderSize.Height));
				}
			}
			double slot = count <= 1 ? RenderSize.Width / 2 : (RenderSize.Width - 2 * SideMargin) / (count - 1);
			double barWidth = slot * 0.8 / lines.Length;
			for (int l = 0; l < lines.Length; l++)
			{
				var line = lines[l];
				var lineBrush = new SolidColorBrush(line.FilteredOut ? Colors.LightGray : line.Color);
				var linePen = new Pen(lineBrush, 1);
				Point? previous = null;
				foreach (var point in line.Data)
				{
					if (float.IsNaN(point.Value))
					{
						previous = null;
						continue;
					}
					var p = new Point(GetX(point.Index, count), GetY(point.Value));
					bool selected = vm.IsSelected(point);
					Brush brush = selected ? Brushes.Magenta : line.DataColor != null && !line.FilteredOut ? new SolidColorBrush(line.DataColor[point.Index]) : lineBrush;
					if (bars)
					{
						// Bars of one x position stand side by side, centred on it, from zero.
						double left = p.X - slot * 0.4 + l * barWidth;
						double zero = GetY(Math.Max(range.Min, Math.Min(range.Max, 0)));
						dc.DrawRectangle(brush, null, new Rect(new Point(left, zero), new Point(left + barWidth, p.Y)));
					}
					else
					{
						if (previous.HasValue)
							dc.DrawLine(linePen, previous.Value, p);
						dc.DrawEllipse(brush, null, p, selected ? PointRadius + 1 : PointRadius, selected ? PointRadius + 1 : PointRadius);
					}
					previous = p;
				}
			}
			dc.Pop();
		}

		/// <summary>
		/// Selects the sample of the point (or bar) under the mouse.
		/// </summary>
		protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
		{
			base.OnMouseLeftButtonUp(e);
			var vm = VM;
			var lines = Lines;
			if (vm == null || lines == null || lines.Length == 0 || !(Range.Max > Range.Min))
				return;
			var position = e.GetPosition(this);
			int count = lines[0].Data.Length;
			double slot = count <= 1 ? RenderSize.Width / 2 : (RenderSize.Width - 2 * SideMargin) / (count - 1);
			double barWidth = slot * 0.8 / lines.Length;
			LineDataVM nearest = null;
			double best = PointRadius + 3;
			for (int l = 0; l < lines.Length; l++)
			{
				foreach (var point in lines[l].Data)
				{
					if (float.IsNaN(point.Value))
						continue;
					// A bar is hit anywhere across its width; a point within a few pixels.
					double left = GetX(point.Index, count) - slot * 0.4 + l * barWidth;
					double distance = vm.GraphType == GraphType.BarPlot
						? (position.X >= left && position.X <= left + barWidth ? 0 : double.MaxValue)
						: (new Point(GetX(point.Index, count), GetY(point.Value)) - position).Length;
					if (distance <= best)
					{
						best = distance;
						nearest = point;
					}
				}
			}
			if (nearest != null)
				vm.OnPointClicked(nearest);
		}
	}
}
