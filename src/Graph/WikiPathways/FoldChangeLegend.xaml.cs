/*
 * Shows a horizontal color legend with its minimum and maximum values, through a view model
 * declared in the control's XAML resources. SetColors passes a float color scale to the view
 * model. The view model copies Min, Max and a horizontal brush from the scale, and copies them
 * again whenever the scale raises ColorScaleChanged. Until a scale is set, Min and Max read -4 and
 * 4 and Brush is null. ConfigCommand runs the scale's own configure command and does nothing while
 * no scale is set.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using JetBrains.Annotations;
using TACResources;
using TACResources.ColorScale;
using Color = System.Windows.Media.Color;

namespace TACViewerLibrary.Graph.WikiPathways
{
	/// <summary>
	/// Interaction logic for FoldChangeLegend.xaml
	/// </summary>
	public partial class FoldChangeLegend : UserControl
	{
		private FoldChangeLegendViewModel ViewModel => (FoldChangeLegendViewModel) Resources["ViewModel"];

		public FoldChangeLegend()
		{
			InitializeComponent();
		}

		public void SetColors(FloatColorScaleVM colorScale)
		{
			ViewModel.SetColorScale(colorScale);
		}
	}

	public sealed class FoldChangeLegendViewModel : INotifyPropertyChanged
	{
		private float _min = -4;
		private float _max = 4;
		private Brush _brush;
		private FloatColorScaleVM _colorScale;

		public Brush Brush
		{
			get { return _brush; }
			// Unlike Min and Max, this setter raises PropertyChanged even when the brush is
			// unchanged.
			private set
			{
				_brush = value;
				OnPropertyChanged();
			}
		}

		public float Min
		{
			get { return _min; }
			private set
			{
				if (_min == value) return;
				_min = value;
				OnPropertyChanged();
			}
		}

		public float Max
		{
			get { return _max; }
			private set
			{
				if (_max == value) return;
				_max = value;
				OnPropertyChanged();
			}
		}

		public void SetColorScale(FloatColorScaleVM colorScale)
		{
			// Unsubscribes from the old scale so its later changes no longer update this legend.
			if (_colorScale != null)
				_colorScale.ColorScaleChanged -= OnColorScaleChanged;
			_colorScale = colorScale;
			// colorScale must not be null, since it is subscribed to and read straight away.
			_colorScale.ColorScaleChanged += OnColorScaleChanged;
			UpdateColors();
		}

		public ICommand ConfigCommand { get; private set; }

		public FoldChangeLegendViewModel()
		{
			ConfigCommand = new GenericCommand(Configure);
		}

		private void Configure()
		{
			_colorScale?.ConfigureCommand.Execute(null);
		}

		private void OnColorScaleChanged()
		{
			UpdateColors();
		}

		private void UpdateColors()
		{
			Min = _colorScale.Min;
			Max = _colorScale.Max;
			Brush = _colorScale.GetHorizontalBrush();
		}

		private static Color GetColor(System.Drawing.Color color)
		{
			return Color.FromArgb(color.A, color.R, color.G, color.B);
		}

		public event PropertyChangedEventHandler PropertyChanged;

		[NotifyPropertyChangedInvocator]
		private void OnPropertyChanged([CallerMemberName] string propertyName = null)
		{
			var handler = PropertyChanged;
			handler?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}
	}
}
