using System;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using TACResources;
using TACResources.ColorScale;

namespace TACViewerLibrary.Graph.ClusteringPlot
{
	/// <summary>
	/// The heat map of a clustering plot: one cell per row and displayed column, coloured by the
	/// plot's colour scale. Hovering reports the cell to the view model, whose details of it
	/// (MouseOverInfo) show in a tooltip, and a click selects it.
	/// </summary>
	public class HeatmapControl : SelectableClusteringControl
	{
		private readonly TupleGraphToolTip _toolTip = new TupleGraphToolTip { Placement = PlacementMode.Relative };

		public HeatmapControl()
		{
			_toolTip.PlacementTarget = this;
			// Readable over the coloured cells.
			_toolTip.SetBackground(Colors.WhiteSmoke.GetAlphaColor(0.9).ToBrush());
		}

		public static readonly DependencyProperty ColorScaleProperty = DependencyProperty.Register(nameof(ColorScale), typeof(FloatColorScaleVM), typeof(HeatmapControl),
			new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender, OnColorScaleChanged));

		/// <summary>
		/// The scale object stays the same when the user edits it, so its change event redraws.
		/// </summary>
		private static void OnColorScaleChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			var control = (HeatmapControl)d;
			if (e.OldValue != null)
				((FloatColorScaleVM)e.OldValue).ColorScaleChanged -= control.InvalidateVisual;
			if (e.NewValue != null)
				((FloatColorScaleVM)e.NewValue).ColorScaleChanged += control.InvalidateVisual;
		}

		public FloatColorScaleVM ColorScale
		{
			get { return (FloatColorScaleVM)GetValue(ColorScaleProperty); }
			set { SetValue(ColorScaleProperty, value); }
		}

		protected override void Draw(DrawingContext drawingContext, HierarchicalClusteringData data, double actualWidth, double verticalOffset, double itemHeight, double itemWidth, int rectWidth, int rectHeight, int verticalStart, int verticalEnd)
		{
			var colorScale = ColorScale;
			if (colorScale == null)
				return;
			int firstRow = Math.Max(0, (int)(verticalStart / itemHeight));
			int lastRow = Math.Min(data.RowCount - 1, (int)(verticalEnd / itemHeight));
			for (int row = firstRow; row <= lastRow; row++)
			{
				for (int col = 0; col < data.ColCount; col++)
				{
					var brush = new SolidColorBrush(colorScale.ColorMap.GetColor((float)data.GetValue(row, col)));
					drawingContext.DrawRectangle(brush, null, new Rect(Math.Floor(col * itemWidth), Math.Floor(row * itemHeight), rectWidth, rectHeight));
				}
			}
		}

		protected override void OnNormalMouseMove(Point pt, int itemIndex, HierarchicalClusteringData data, double actualWidth, double percentageToShow, double viewportHeight, double itemsToShow, double itemHeight)
		{
			var vm = DataContext as ClusteringPlotVM;
			if (vm == null)
				return;
			vm.MouseOverItem = new Tuple<int, int>(itemIndex, GetColumn(pt, data));
			// Below and right of the pointer, clear of the cell under it.
			_toolTip.SetData(vm.MouseOverInfo);
			_toolTip.HorizontalOffset = pt.X + 6;
			_toolTip.VerticalOffset = pt.Y + 20;
			_toolTip.IsOpen = _toolTip.HasData;
		}

		protected override void OnDragStart()
		{
			_toolTip.IsOpen = false;
			base.OnDragStart();
		}

		protected override void OnMouseLeave(MouseEventArgs e)
		{
			var vm = DataContext as ClusteringPlotVM;
			if (vm != null)
				vm.MouseOverItem = null;
			_toolTip.IsOpen = false;
			base.OnMouseLeave(e);
		}

		protected override void OnNormalMouseUp(Point pt)
		{
			var vm = DataContext as ClusteringPlotVM;
			var data = Data;
			if (vm == null || data == null || data.RowCount <= 0 || ActualHeight <= 0)
				return;
			int row = (int)(pt.Y / (ActualHeight / data.RowCount));
			if (row >= 0 && row < data.RowCount)
				vm.OnItemClicked(row, GetColumn(pt, data));
		}

		private int GetColumn(Point pt, HierarchicalClusteringData data)
		{
			if (ActualWidth <= 0 || data.ColCount <= 0)
				return -1;
			return Math.Min(data.ColCount - 1, Math.Max(0, (int)(pt.X / (ActualWidth / data.ColCount))));
		}
	}
}
