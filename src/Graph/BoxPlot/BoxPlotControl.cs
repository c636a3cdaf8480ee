using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using TACLibrary;
using TACResources.Graph;

namespace TACViewerLibrary.Graph.BoxPlot
{
	/// <summary>
	/// Draws one group of boxes per bucket (sample), one box per selected percentile step: the box
	/// spans the 25th to 75th percentile with the median inside, the whiskers the 10th to 90th.
	/// Hovering shows the step's values and a click selects the sample.
	/// </summary>
	public class BoxPlotControl : FrameworkElement
	{
		public static readonly DependencyProperty BucketsProperty = DependencyProperty.Register(nameof(Buckets), typeof(BoxPlotBucketVM[]), typeof(BoxPlotControl),
			new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender));
		public static readonly DependencyProperty RangeYProperty = DependencyProperty.Register(nameof(RangeY), typeof(GraphRange), typeof(BoxPlotControl),
			new FrameworkPropertyMetadata(GraphRange.Default, FrameworkPropertyMetadataOptions.AffectsRender));
		/// <summary>
		/// Carries no data. Any change of its value re-renders the plot, e.g. after the buckets
		/// changed in place.
		/// </summary>
		public static readonly DependencyProperty RefreshFlagProperty = DependencyProperty.Register(nameof(RefreshFlag), typeof(int), typeof(BoxPlotControl),
			new FrameworkPropertyMetadata(0, FrameworkPropertyMetadataOptions.AffectsRender));
		public static readonly DependencyProperty ShowGridYProperty = DependencyProperty.Register(nameof(ShowGridY), typeof(bool), typeof(BoxPlotControl),
			new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.AffectsRender));
		public static readonly DependencyProperty NumOfTicksYProperty = DependencyProperty.Register(nameof(NumOfTicksY), typeof(int), typeof(BoxPlotControl),
			new FrameworkPropertyMetadata(5, FrameworkPropertyMetadataOptions.AffectsRender));

		private static readonly Pen _pen = new Pen(Brushes.Black, 1);
		private readonly TupleGraphToolTip _toolTip = new TupleGraphToolTip();

		public BoxPlotBucketVM[] Buckets
		{
			get { return (BoxPlotBucketVM[])GetValue(BucketsProperty); }
			set { SetValue(BucketsProperty, value); }
		}

		public GraphRange RangeY
		{
			get { return (GraphRange)GetValue(RangeYProperty); }
			set { SetValue(RangeYProperty, value); }
		}

		public int RefreshFlag
		{
			get { return (int)GetValue(RefreshFlagProperty); }
			set { SetValue(RefreshFlagProperty, value); }
		}

		/// <summary>
		/// Grid lines at the ticks of the Y scale beside the plot, drawn under the boxes.
		/// </summary>
		public bool ShowGridY
		{
			get { return (bool)GetValue(ShowGridYProperty); }
			set { SetValue(ShowGridYProperty, value); }
		}

		public int NumOfTicksY
		{
			get { return (int)GetValue(NumOfTicksYProperty); }
			set { SetValue(NumOfTicksYProperty, value); }
		}

		public BoxPlotControl()
		{
			ToolTip = _toolTip;
		}

		/// <summary>
		/// Max maps to the top (0) and Min to the bottom. For example, range 0..10 at height 200
		/// puts 7.5 at 200 * 2.5 / 10 = 50. A flat range puts every value at the bottom instead of
		/// dividing by zero.
		/// </summary>
		private double ToY(double value)
		{
			var range = RangeY;
			if (range.Max == range.Min)
				return ActualHeight;
			return ActualHeight * (range.Max - value) / (range.Max - range.Min);
		}

		protected override void OnRender(DrawingContext drawingContext)
		{
			// The white fill also makes the whole area hit-testable, so mouse moves and clicks
			// between boxes still reach this control.
			drawingContext.DrawRectangle(Brushes.White, null, new Rect(0, 0, ActualWidth, ActualHeight));
			GraphGrid.Draw(drawingContext, RenderSize, false, 0, ShowGridY, NumOfTicksY);
			var buckets = Buckets;
			if (buckets == null || buckets.Length == 0)
				return;
			double bucketWidth = ActualWidth / buckets.Length;
			for (int i = 0; i < buckets.Length; i++)
			{
				var infos = buckets[i].Infos;
				// Each bucket is split into equal slots, one per step. Max keeps an empty step
				// list from dividing by zero.
				double boxWidth = bucketWidth / Math.Max(1, infos.Length);
				Brush fill = buckets[i].Row.IsSelected ? Brushes.DodgerBlue : Brushes.LightSteelBlue;
				for (int j = 0; j < infos.Length; j++)
				{
					var info = infos[j];
					// A null step leaves its slot empty, so the other boxes keep the slot of their
					// index and Find still lines up.
					if (info == null)
						continue;
					// The box takes the middle 70% of its slot. For example, bucketWidth 100 with
					// 2 steps gives a slot of 50, so step 1 of bucket 0 starts at 50 + 7.5 and is
					// 35 wide.
					double left = i * bucketWidth + j * boxWidth + boxWidth * 0.15;
					double width = boxWidth * 0.7;
					double center = left + width / 2;
					drawingContext.DrawLine(_pen, new Point(center, ToY(info.UpperWhisker)), new Point(center, ToY(info.Percentile_75)));
					drawingContext.DrawLine(_pen, new Point(center, ToY(info.Percentile_25)), new Point(center, ToY(info.LowerWhisker)));
					drawingContext.DrawRectangle(fill, _pen, new Rect(new Point(left, ToY(info.Percentile_75)), new Point(left + width, ToY(info.Percentile_25))));
					// Drawn after the box so the fill doesn't cover the median.
					drawingContext.DrawLine(_pen, new Point(left, ToY(info.Percentile_50)), new Point(left + width, ToY(info.Percentile_50)));
				}
			}
		}

		/// <summary>
		/// The bucket and step under the point, or nulls.
		/// </summary>
		private Tuple<BoxPlotBucketVM, PercentilesInfo> Find(Point pt)
		{
			var buckets = Buckets;
			if (buckets == null || buckets.Length == 0 || ActualWidth <= 0)
				return null;
			double bucketWidth = ActualWidth / buckets.Length;
			// The whole slot counts as a hit, margins included. A point at x == ActualWidth gives
			// i == Length and is rejected below.
			int i = (int)(pt.X / bucketWidth);
			if (i < 0 || i >= buckets.Length || buckets[i].Infos.Length == 0)
				return null;
			// With bucketWidth 100 and 2 steps, x = 130 gives i = 1 and j = (130 - 100) / 50 = 0.
			// A null step still returns a tuple with a null Item2.
			int j = (int)((pt.X - i * bucketWidth) / (bucketWidth / buckets[i].Infos.Length));
			return j < 0 || j >= buckets[i].Infos.Length ? null : Tuple.Create(buckets[i], buckets[i].Infos[j]);
		}

		protected override void OnMouseMove(MouseEventArgs e)
		{
			var vm = DataContext as SignalBoxPlotVM;
			var item = Find(e.GetPosition(this));
			// The tooltip clears off any step, on an empty slot, or when the DataContext isn't a
			// SignalBoxPlotVM.
			_toolTip.SetData(vm == null || item == null || item.Item2 == null ? null : vm.GetToolTipContents(item.Item1, item.Item2));
			_toolTip.IsOpen = _toolTip.HasData;
			base.OnMouseMove(e);
		}

		protected override void OnMouseLeave(MouseEventArgs e)
		{
			_toolTip.IsOpen = false;
			base.OnMouseLeave(e);
		}

		protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
		{
			var vm = DataContext as SignalBoxPlotVM;
			var item = Find(e.GetPosition(this));
			// Item2 may be null here when the click lands on an empty slot.
			if (vm != null && item != null)
				vm.OnItemClicked(item.Item1, item.Item2);
			base.OnMouseLeftButtonUp(e);
		}
	}
}
