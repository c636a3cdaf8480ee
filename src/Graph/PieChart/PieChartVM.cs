using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace TACViewerLibrary.Graph.PieChart
{
	/// <summary>
	/// A pie chart drawn to a bitmap for the summary documents: an optional title above, the pie of
	/// the given diameter, and a legend of the slices with their counts and percentages beside it.
	/// </summary>
	public class PieChartVM
	{
		private const double Margin = 6;
		private const double FontSize = 11;
		private const double LegendBox = 10;
		private static readonly Typeface _typeface = new Typeface("Segoe UI");

		private readonly string _title;
		private readonly List<PieSliceVM> _slices;
		private readonly int _size;

		public PieChartVM(string title, List<PieSliceVM> slices, int size)
		{
			_title = title;
			_slices = slices ?? new List<PieSliceVM>();
			_size = size;
		}

		/// <summary>
		/// Draws the chart at 96 dpi. Slices share the circle in proportion to their values, starting
		/// at twelve o'clock and going clockwise; with no counts at all only the outline is drawn.
		/// </summary>
		public BitmapSource CreateImage()
		{
			var visual = new DrawingVisual();
			double total = _slices.Where(s => s.Value > 0).Sum(s => (double)s.Value);
			var legend = _slices.Select(s => Text(string.Format("{0}: {1} ({2:0.#}%)", s.Label, s.Value, total > 0 ? Math.Max(0, s.Value) * 100 / total : 0))).ToList();
			var title = string.IsNullOrEmpty(_title) ? null : Text(_title, FontWeights.Bold);

			double top = Margin + (title == null ? 0 : title.Height + Margin);
			double lineHeight = Math.Max(LegendBox, legend.Count == 0 ? 0 : legend.Max(t => t.Height)) + 2;
			double legendLeft = Margin + _size + 2 * Margin;
			double width = legendLeft + (legend.Count == 0 ? 0 : LegendBox + 4 + legend.Max(t => t.Width)) + Margin;
			width = Math.Max(width, title == null ? 0 : title.Width + 2 * Margin);
			double height = top + Math.Max(_size, legend.Count * lineHeight) + Margin;

			using (var dc = visual.RenderOpen())
			{
				dc.DrawRectangle(Brushes.White, null, new Rect(0, 0, width, height));
				if (title != null)
					dc.DrawText(title, new Point(Margin, Margin));

				var center = new Point(Margin + _size / 2.0, top + _size / 2.0);
				double radius = _size / 2.0;
				double angle = 0;
				foreach (var slice in _slices.Where(s => s.Value > 0))
				{
					double sweep = 360 * slice.Value / total;
					var brush = new SolidColorBrush(slice.Color);
					if (sweep >= 360)
						dc.DrawEllipse(brush, null, center, radius, radius);
					else
						dc.DrawGeometry(brush, null, CreateSlice(center, radius, angle, sweep));
					angle += sweep;
				}
				dc.DrawEllipse(null, new Pen(Brushes.Gray, 1), center, radius, radius);

				for (int i = 0; i < legend.Count; i++)
				{
					double y = top + i * lineHeight;
					dc.DrawRectangle(new SolidColorBrush(_slices[i].Color), new Pen(Brushes.Gray, 0.5), new Rect(legendLeft, y + (lineHeight - LegendBox) / 2, LegendBox, LegendBox));
					dc.DrawText(legend[i], new Point(legendLeft + LegendBox + 4, y + (lineHeight - legend[i].Height) / 2));
				}
			}

			var bitmap = new RenderTargetBitmap((int)Math.Ceiling(width), (int)Math.Ceiling(height), 96, 96, PixelFormats.Pbgra32);
			bitmap.Render(visual);
			bitmap.Freeze();
			return bitmap;
		}

		/// <summary>
		/// A wedge from the centre, starting angle degrees clockwise from twelve o'clock.
		/// </summary>
		private static Geometry CreateSlice(Point center, double radius, double angle, double sweep)
		{
			Func<double, Point> pointAt = a => new Point(
				center.X + radius * Math.Sin(a * Math.PI / 180),
				center.Y - radius * Math.Cos(a * Math.PI / 180));
			var figure = new PathFigure { StartPoint = center, IsClosed = true };
			figure.Segments.Add(new LineSegment(pointAt(angle), true));
			figure.Segments.Add(new ArcSegment(pointAt(angle + sweep), new Size(radius, radius), 0, sweep > 180, SweepDirection.Clockwise, true));
			return new PathGeometry(new[] { figure });
		}

		private static FormattedText Text(string text, FontWeight? weight = null)
		{
			var typeface = weight == null ? _typeface : new Typeface(_typeface.FontFamily, FontStyles.Normal, weight.Value, FontStretches.Normal);
			return new FormattedText(text ?? string.Empty, CultureInfo.CurrentUICulture, FlowDirection.LeftToRight, typeface, FontSize, Brushes.Black);
		}
	}
}
