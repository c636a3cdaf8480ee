using System.Windows.Media;

namespace TACResources.ColorScale
{
	/// <summary>
	/// Immutable snapshot of a colour scale: maps a value to a colour between the lower, mid and
	/// upper stops. Values at or below Min get the lower colour, at or above Max the upper colour,
	/// values inside the mid band [midLower, midUpper] the mid colour; between, colours blend
	/// linearly. NaN maps to transparent.
	/// </summary>
	public class FloatColorMap
	{
		private readonly Color _lower, _mid, _upper;
		private readonly float _min, _max, _midLower, _midUpper;

		internal FloatColorMap(Color lower, Color mid, Color upper, float min, float max, float midLower, float midUpper)
		{
			_lower = lower;
			_mid = mid;
			_upper = upper;
			_min = min;
			_max = max;
			_midLower = midLower;
			_midUpper = midUpper;
		}

		public Color GetColor(float value)
		{
			if (float.IsNaN(value))
				return Colors.Transparent;
			if (value <= _min)
				return _lower;
			if (value >= _max)
				return _upper;
			if (value < _midLower)
				return Blend(_lower, _mid, (value - _min) / (_midLower - _min));
			if (value > _midUpper)
				return Blend(_mid, _upper, (value - _midUpper) / (_max - _midUpper));
			return _mid;
		}

		/// <summary>
		/// Colour at fraction t (0..1) of the way from a to b, alpha included.
		/// </summary>
		private static Color Blend(Color a, Color b, float t)
		{
			return Color.FromArgb(
				(byte)(a.A + (b.A - a.A) * t + 0.5f),
				(byte)(a.R + (b.R - a.R) * t + 0.5f),
				(byte)(a.G + (b.G - a.G) * t + 0.5f),
				(byte)(a.B + (b.B - a.B) * t + 0.5f));
		}
	}
}
