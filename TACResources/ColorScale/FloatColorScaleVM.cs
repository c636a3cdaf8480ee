using System;
using System.Globalization;
using System.Text;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using TACResources.ViewModels;

namespace TACResources.ColorScale
{
	/// <summary>
	/// A user-configurable colour scale from a lower through a mid to an upper colour over a value
	/// range. The range is either set by the user or, with automatic min/max, the data range given
	/// by UpdateAutoMinAndMax. With mid thresholds, values inside a band around the mid point all
	/// get the mid colour. Settings are stored as "Key=value;..." text.
	/// </summary>
	public class FloatColorScaleVM : BaseVM
	{
		private readonly float _midPoint;
		private float _autoMin, _autoMax;

		/// <param name="upperColor">Colour of high values (e.g. red for up-regulation).</param>
		/// <param name="lowerColor">Colour of low values.</param>
		/// <param name="midPoint">Position of the mid colour as a fraction of the range.</param>
		/// <param name="autoMinMax">Whether the range follows the data range at first.</param>
		/// <param name="hasOptions">Whether the user may change the colours.</param>
		/// <param name="hasAutoMinMax">Whether the user may switch automatic min/max.</param>
		/// <param name="min">The user's range; left out (NaN), the scale follows the data range until one is set.</param>
		/// <param name="autoMin">The data range until UpdateAutoMinAndMax gives one.</param>
		/// <param name="addMidThresholds">Whether the scale has a mid band the user may widen.</param>
		public FloatColorScaleVM(Color upperColor, Color midColor, Color lowerColor, float midPoint, bool autoMinMax, bool hasOptions, bool hasAutoMinMax,
			float min = float.NaN, float max = float.NaN, float autoMin = 0, float autoMax = 1, bool addMidThresholds = false)
		{
			LowerColor = lowerColor;
			MidColor = midColor;
			UpperColor = upperColor;
			_midPoint = midPoint;
			AutoMinMax = autoMinMax;
			HasOptions = hasOptions;
			HasAutoMinMax = hasAutoMinMax;
			HasMidThresholds = addMidThresholds;
			CustomMin = min;
			CustomMax = max;
			_autoMin = autoMin;
			_autoMax = autoMax;
			MidLower = MidUpper = MidValue;
			ColorMap = CreateColorMap();
			ConfigureCommand = new GenericCommand(Configure);
		}

		/// <summary>
		/// Raised whenever the colours or the effective range change.
		/// </summary>
		public event Action ColorScaleChanged;

		#region Properties

		public Color LowerColor { get; private set; }
		public Color UpperColor { get; private set; }
		internal Color MidColor { get; private set; }

		internal bool AutoMinMax { get; private set; }
		internal bool HasOptions { get; }
		internal bool HasAutoMinMax { get; }
		internal bool HasMidThresholds { get; }
		internal float CustomMin { get; private set; }
		internal float CustomMax { get; private set; }
		internal float MidLower { get; private set; }
		internal float MidUpper { get; private set; }
		internal float AutoMin => _autoMin;
		internal float AutoMax => _autoMax;

		/// <summary>
		/// Effective lower end: the data minimum with automatic min/max or no range of the user's,
		/// else the user's.
		/// </summary>
		public float Min => AutoMinMax || float.IsNaN(CustomMin) ? _autoMin : CustomMin;

		/// <summary>
		/// Effective upper end, chosen as Min is.
		/// </summary>
		public float Max => AutoMinMax || float.IsNaN(CustomMax) ? _autoMax : CustomMax;

		private float MidValue => Min + (Max - Min) * _midPoint;

		/// <summary>
		/// The current mapping, replaced whenever the scale changes.
		/// </summary>
		public FloatColorMap ColorMap { get; private set; }

		/// <summary>
		/// Opens the dialog that edits the scale.
		/// </summary>
		public ICommand ConfigureCommand { get; }

		#endregion

		/// <summary>
		/// Left-to-right gradient of the scale, with the mid colour at the mid band.
		/// </summary>
		public Brush GetHorizontalBrush()
		{
			float span = Max - Min;
			double lowStop = span > 0 ? (GetMidLower() - Min) / span : _midPoint;
			double highStop = span > 0 ? (GetMidUpper() - Min) / span : _midPoint;
			var brush = new LinearGradientBrush(new GradientStopCollection
			{
				new GradientStop(LowerColor, 0),
				new GradientStop(MidColor, lowStop),
				new GradientStop(MidColor, highStop),
				new GradientStop(UpperColor, 1)
			}, new Point(0, 0.5), new Point(1, 0.5));
			brush.Freeze();
			return brush;
		}

		/// <summary>
		/// Stores the data range; with automatic min/max the scale follows it.
		/// </summary>
		public void UpdateAutoMinAndMax(float min, float max)
		{
			_autoMin = min;
			_autoMax = max;
			if (AutoMinMax || float.IsNaN(CustomMin) || float.IsNaN(CustomMax))
				Update();
		}

		/// <summary>
		/// Rounds outward to the nearest half step of the value's leading digit: down, or up when
		/// roundUp is set. For example -3.7 gives -4, 0.37 gives 0.35, and 12.3 rounded up gives 15.
		/// </summary>
		public static float RoundToNiceNumber(float value, bool roundUp = false)
		{
			if (value == 0 || float.IsNaN(value) || float.IsInfinity(value))
				return value;
			double step = Math.Pow(10, Math.Floor(Math.Log10(Math.Abs(value)))) / 2;
			double steps = value / step;
			return (float)((roundUp ? Math.Ceiling(steps) : Math.Floor(steps)) * step);
		}

		#region Settings

		public string GetSettingString()
		{
			var s = new StringBuilder();
			s.Append("Lower=").Append(LowerColor).Append(';');
			s.Append("Mid=").Append(MidColor).Append(';');
			s.Append("Upper=").Append(UpperColor).Append(';');
			s.Append("Auto=").Append(AutoMinMax).Append(';');
			s.Append("Min=").Append(CustomMin.ToString("R", CultureInfo.InvariantCulture)).Append(';');
			s.Append("Max=").Append(CustomMax.ToString("R", CultureInfo.InvariantCulture));
			if (HasMidThresholds)
			{
				s.Append(";MidLower=").Append(MidLower.ToString("R", CultureInfo.InvariantCulture));
				s.Append(";MidUpper=").Append(MidUpper.ToString("R", CultureInfo.InvariantCulture));
			}
			return s.ToString();
		}

		/// <summary>
		/// Applies a string from GetSettingString; missing or unreadable entries keep their values.
		/// </summary>
		public void ApplySettings(string settings)
		{
			if (string.IsNullOrEmpty(settings))
				return;

			foreach (string entry in settings.Split(';'))
			{
				int eq = entry.IndexOf('=');
				if (eq < 0)
					continue;
				string value = entry.Substring(eq + 1);
				float number;
				bool isNumber = float.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out number);
				bool flag;
				switch (entry.Substring(0, eq))
				{
					case "Lower": LowerColor = ParseColor(value, LowerColor); break;
					case "Mid": MidColor = ParseColor(value, MidColor); break;
					case "Upper": UpperColor = ParseColor(value, UpperColor); break;
					case "Auto": if (bool.TryParse(value, out flag)) AutoMinMax = flag; break;
					case "Min": if (isNumber) CustomMin = number; break;
					case "Max": if (isNumber) CustomMax = number; break;
					case "MidLower": if (isNumber) MidLower = number; break;
					case "MidUpper": if (isNumber) MidUpper = number; break;
				}
			}
			Update();
		}

		private static Color ParseColor(string text, Color fallback)
		{
			try
			{
				return (Color)ColorConverter.ConvertFromString(text);
			}
			catch (Exception e) when (e is FormatException || e is NotSupportedException)
			{
				return fallback;
			}
		}

		#endregion

		#region Configure

		private void Configure()
		{
			new FloatColorScaleDialog(this) { Owner = Application.Current?.MainWindow }.ShowDialog();
		}

		/// <summary>
		/// Takes the values confirmed in the dialog.
		/// </summary>
		internal void Set(Color lower, Color mid, Color upper, bool autoMinMax, float min, float max, float midLower, float midUpper)
		{
			LowerColor = lower;
			MidColor = mid;
			UpperColor = upper;
			AutoMinMax = autoMinMax;
			CustomMin = min;
			CustomMax = max;
			MidLower = midLower;
			MidUpper = midUpper;
			Update();
		}

		#endregion

		/// <summary>
		/// The mid band, clamped into the range; without mid thresholds it is the mid point.
		/// </summary>
		private float GetMidLower() => HasMidThresholds ? Math.Max(Min, Math.Min(MidLower, MidValue)) : MidValue;
		private float GetMidUpper() => HasMidThresholds ? Math.Min(Max, Math.Max(MidUpper, MidValue)) : MidValue;

		private FloatColorMap CreateColorMap()
		{
			return new FloatColorMap(LowerColor, MidColor, UpperColor, Min, Max, GetMidLower(), GetMidUpper());
		}

		private void Update()
		{
			ColorMap = CreateColorMap();
			OnPropertyChanged(nameof(ColorMap));
			ColorScaleChanged?.Invoke();
		}
	}
}
