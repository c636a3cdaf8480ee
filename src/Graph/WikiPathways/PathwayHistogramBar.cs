/*
 * Draws one row of a pathway histogram. A text label sits at the left with optional content at the
 * right, and two horizontal bars lie below them. The constructor builds the layout grid in code,
 * binding the label to Text and the right-hand ContentControl to BarContent. Each render first
 * resizes the label font to fill the text band. It then draws the up and down set counts end to
 * end in a thin band scaled against MaximumSetsCount, and the significance bar in the bottom band
 * scaled against MaxSignificance.
 */
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Markup;
using System.Windows.Media;

namespace TACViewerLibrary.Graph.WikiPathways
{
	/// <summary>
	/// XAML child content goes to BarContent instead of Content, so the grid built in the
	/// constructor isn't replaced.
	/// </summary>
	[ContentProperty("BarContent")]
	public class PathwayHistogramBar : ContentControl
	{
		/// <summary>
		/// Vertical split of ActualHeight: text gets the top 0.7 and the set bars the next 0.15,
		/// leaving the bottom 0.15 for significance; with height 40 that is 0 to 28, 28 to 34 and
		/// 34 to 40.
		/// </summary>
		private const double BarRelativeHeight = 0.15;
		private const double TextRelativeHeight = 0.7;

		public static readonly DependencyProperty MaximumSetsCountProperty = DependencyProperty.Register(
			"MaximumSetsCount",
			typeof(int),
			typeof(PathwayHistogramBar),
			new FrameworkPropertyMetadata(0, FrameworkPropertyMetadataOptions.AffectsRender));

		public static readonly DependencyProperty MaxSignificanceProperty = DependencyProperty.Register(
			"MaxSignificance",
			typeof(float),
			typeof(PathwayHistogramBar),
			new FrameworkPropertyMetadata((float) 0, FrameworkPropertyMetadataOptions.AffectsRender));

		public static readonly DependencyProperty SignificanceProperty = DependencyProperty.Register(
			"Significance",
			typeof(float),
			typeof(PathwayHistogramBar),
			new FrameworkPropertyMetadata((float) 0, FrameworkPropertyMetadataOptions.AffectsRender));

		public static readonly DependencyProperty UpSetsCountProperty = DependencyProperty.Register(
			"UpSetsCount",
			typeof(int), typeof(PathwayHistogramBar),
			new FrameworkPropertyMetadata(0, FrameworkPropertyMetadataOptions.AffectsRender));

		public static readonly DependencyProperty DownSetsCountProperty = DependencyProperty.Register(
			"DownSetsCount",
			typeof(int),
			typeof(PathwayHistogramBar),
			new FrameworkPropertyMetadata(0, FrameworkPropertyMetadataOptions.AffectsRender));

		public static readonly DependencyProperty UpSetsBarFillProperty = DependencyProperty.Register(
			"UpSetsBarFill",
			typeof(Brush),
			typeof(PathwayHistogramBar),
			new FrameworkPropertyMetadata(Brushes.LightPink, FrameworkPropertyMetadataOptions.AffectsRender));

		public static readonly DependencyProperty DownSetsBarFillProperty = DependencyProperty.Register(
			"DownSetsBarFill",
			typeof(Brush),
			typeof(PathwayHistogramBar),
			new FrameworkPropertyMetadata(Brushes.LightSkyBlue, FrameworkPropertyMetadataOptions.AffectsRender));

		public static readonly DependencyProperty SignificanceBarFillProperty = DependencyProperty.Register(
			"SignificanceBarFill",
			typeof(Brush),
			typeof(PathwayHistogramBar),
			new FrameworkPropertyMetadata(Brushes.Orange, FrameworkPropertyMetadataOptions.AffectsRender));

		/// <summary>
		/// Text has no AffectsRender flag, but the OnPropertyChanged override still invalidates the
		/// visual when it changes.
		/// </summary>
		public static readonly DependencyProperty TextProperty = DependencyProperty.Register(
			"Text",
			typeof(string),
			typeof(PathwayHistogramBar),
			new PropertyMetadata(string.Empty));

		public static readonly DependencyProperty BarContentProperty = DependencyProperty.Register(
			"BarContent",
			typeof(object),
			typeof(PathwayHistogramBar),
			new PropertyMetadata(null));

		public int MaximumSetsCount
		{
			get { return (int) GetValue(MaximumSetsCountProperty); }
			set { SetValue(MaximumSetsCountProperty, value); }
		}

		public float MaxSignificance
		{
			get { return (float) GetValue(MaxSignificanceProperty); }
			set { SetValue(MaxSignificanceProperty, value); }
		}

		public float Significance
		{
			get { return (float) GetValue(SignificanceProperty); }
			set { SetValue(SignificanceProperty, value); }
		}

		public int UpSetsCount
		{
			get { return (int) GetValue(UpSetsCountProperty); }
			set { SetValue(UpSetsCountProperty, value); }
		}

		public int DownSetsCount
		{
			get { return (int) GetValue(DownSetsCountProperty); }
			set { SetValue(DownSetsCountProperty, value); }
		}

		public Brush UpSetsBarFill
		{
			get { return (Brush) GetValue(UpSetsBarFillProperty); }
			set { SetValue(UpSetsBarFillProperty, value); }
		}

		public Brush DownSetsBarFill
		{
			get { return (Brush) GetValue(DownSetsBarFillProperty); }
			set { SetValue(DownSetsBarFillProperty, value); }
		}

		public Brush SignificanceBarFill
		{
			get { return (Brush) GetValue(SignificanceBarFillProperty); }
			set { SetValue(SignificanceBarFillProperty, value); }
		}

		public string Text
		{
			get { return (string) GetValue(TextProperty); }
			set { SetValue(TextProperty, value); }
		}

		public object BarContent
		{
			get { return GetValue(BarContentProperty); }
			set { SetValue(BarContentProperty, value); }
		}

		/// <summary>
		/// Invalidates the visual for every dependency property change, not only the ones
		/// registered with AffectsRender.
		/// </summary>
		protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
		{
			InvalidateVisual();
			base.OnPropertyChanged(e);
		}

		public PathwayHistogramBar()
		{
			CreateLayout();
		}

		private void CreateLayout()
		{
			var panel = new Grid();
			panel.ColumnDefinitions.Add(new ColumnDefinition());
			// Column 0 takes the remaining width for the label; column 1 sizes to the tag content.
			panel.ColumnDefinitions.Add(new ColumnDefinition {Width = GridLength.Auto});

			_title = CreateTitleTextBlock();
			_tags = new ContentControl();
			// Source is this control, so the binding doesn't depend on the DataContext.
			_tags.SetBinding(ContentProperty, new Binding("BarContent") {Source = this});

			Grid.SetColumn(_title, 0);
			Grid.SetColumn(_tags, 1);

			panel.Children.Add(_title);
			panel.Children.Add(_tags);

			Content = panel;
		}

		private TextBlock _title;
		private ContentControl _tags;

		private TextBlock CreateTitleTextBlock()
		{
			TextBlock block = CreateTextBlock();
			block.SetBinding(TextBlock.TextProperty, new Binding("Text") {Source = this});
			return block;
		}

		private static TextBlock CreateTextBlock()
		{
			// The label is left-aligned with a 3 px left margin and ends in an ellipsis when too
			// long.
			return new TextBlock
			{
				HorizontalAlignment = HorizontalAlignment.Left,
				VerticalAlignment = VerticalAlignment.Stretch,
				TextTrimming = TextTrimming.CharacterEllipsis,
				Margin = new Thickness(3, 0, 0, 0)
			};
		}

		protected override void OnRender(DrawingContext dc)
		{
			// The font is adjusted before the bars are drawn; the bars' geometry depends only on
			// ActualWidth and ActualHeight.
			AdjustLabelFontSize();
			DrawUpDownBars(dc);
			DrawSignificanceBars(dc);
		}

		private void DrawUpDownBars(DrawingContext dc)
		{
			// Linear scale: with ActualWidth 200, MaximumSetsCount 10, UpSetsCount 3 and
			// DownSetsCount 2, the up bar spans 0 to 60 and the down bar spans 60 to 100.
			double relRange = ActualWidth / MaximumSetsCount;
			double uLen = relRange * UpSetsCount;
			double dLen = relRange * DownSetsCount;

			dc.DrawRectangle(UpSetsBarFill, null, GetUpSetsRectangle(uLen));
			dc.DrawRectangle(DownSetsBarFill, null, GetDownSetsRectangle(uLen, dLen));
		}

		private void DrawSignificanceBars(DrawingContext dc)
		{
			// With ActualWidth 200, MaxSignificance 4 and Significance 1, the bar is 50 wide.
			double len = ActualWidth / MaxSignificance * Significance;
			dc.DrawRectangle(SignificanceBarFill, null, GetSignificanceRectangle(len));
		}

		private Rect GetDownSetsRectangle(double uLen, double dLen)
		{
			// The down bar starts where the up bar ends, so the two read as one stacked bar from
			// the left edge.
			int left = 0;
			var topLeft = new Point(left + uLen, GetTextHeight());
			var bottomRight = new Point(left + uLen + dLen, GetTextHeight() + GetHistogramBarHeight());
			return new Rect(topLeft, bottomRight);
		}

		private Rect GetUpSetsRectangle(double uLen)
		{
			int left = 0;
			var topLeft = new Point(left, GetTextHeight());
			var bottomRight = new Point(left + uLen, GetTextHeight() + GetHistogramBarHeight());
			return new Rect(topLeft, bottomRight);
		}

		private Rect GetSignificanceRectangle(double len)
		{
			int left = 0;
			// Spans from the bottom of the set bars to the control's full height.
			var topLeft = new Point(left, GetTextHeight() + GetHistogramBarHeight());
			var bottomRight = new Point(left + len, ActualHeight);
			return new Rect(topLeft, bottomRight);
		}

		private double GetHistogramBarHeight()
		{
			return ActualHeight * BarRelativeHeight;
		}

		private double GetTextHeight()
		{
			return ActualHeight * TextRelativeHeight;
		}

		private void AdjustLabelFontSize()
		{
			FormattedText ft = CreateFormattedText();
			double size = AdjustSizeToFit(ft);
			// A non-positive result keeps the current FontSize; this happens, for example, when
			// ActualHeight is 0 and the shrink loop runs down to zero.
			if (IsSizeLessOrEqualToZero(size))
				return;
			FontSize = size;
		}

		private FormattedText CreateFormattedText()
		{
			return new FormattedText(
				Text,
				CultureInfo.InvariantCulture,
				FlowDirection,
				new Typeface(FontFamily, FontStyle, FontWeight, FontStretch),
				FontSize,
				Foreground);
		}

		private double AdjustSizeToFit(FormattedText ft)
		{
			// Shrinks first, then grows, so the result ends at the first 0.1 step whose text
			// height reaches the band height, and may be up to one step taller than the band.
			double size = FontSize;
			size = DecreaseFontSizeToFit(ft, size);
			size = IncreaseFontSizeToFit(ft, size);
			return size;
		}

		private double DecreaseFontSizeToFit(FormattedText ft, double size)
		{
			double maxHeight = GetTextHeight();
			// The size test is part of the loop condition, so a step that reaches zero or below is
			// returned but never applied to ft; the caller then rejects it.
			while (ft.Height > maxHeight && !IsSizeLessOrEqualToZero(size = size - 0.1))
				ft.SetFontSize(size);
			return size;
		}

		private double IncreaseFontSizeToFit(FormattedText ft, double size)
		{
			double maxHeight = GetTextHeight();
			// Runs only while the text is strictly shorter than the band, so text that already
			// fits exactly keeps its size.
			while (ft.Height < maxHeight)
				ft.SetFontSize(size = size + 0.1);
			return size;
		}

		private static bool IsSizeLessOrEqualToZero(double size)
		{
			// Written as not-greater-than-zero so NaN also counts as invalid.
			return !(size > 0);
		}
	}
}
