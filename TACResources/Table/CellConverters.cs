using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;
using TACResources.ColorScale;

namespace TACResources.Table
{
	/// <summary>
	/// The background of a column's cells, from the row of the cell.
	/// </summary>
	public abstract class CellBackgroundConverter : IValueConverter
	{
		/// <summary>The background of the row's cell; null for none.</summary>
		protected abstract Brush GetBackground(IRow row);

		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			var row = value as IRow;
			return row == null ? null : GetBackground(row);
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			throw new NotSupportedException();
		}
	}

	/// <summary>
	/// Colours cells by a pass/fail value: <see cref="PassBrush"/> when it passes, red when not.
	/// </summary>
	public class PassFailBackgroundConverter : CellBackgroundConverter
	{
		private readonly IValueRetriever<bool> _passRetriever;

		public PassFailBackgroundConverter(IValueRetriever<bool> passRetriever)
		{
			_passRetriever = passRetriever;
		}

		public Brush PassBrush { get; set; } = TableConstants.PassBrush;

		protected override Brush GetBackground(IRow row)
		{
			bool passed;
			if (!_passRetriever.TryGetValue(row, out passed))
			{
				return null;
			}
			return passed ? PassBrush : TableConstants.FailBrush;
		}
	}

	/// <summary>
	/// Colours cells by their number on a colour scale.
	/// </summary>
	public class FloatColorScaleBackgroundConverter : CellBackgroundConverter
	{
		private readonly FloatColorScaleVM _scale;
		private readonly IValueRetriever<float> _retriever;

		public FloatColorScaleBackgroundConverter(FloatColorScaleVM scale, IValueRetriever<float> retriever)
		{
			_scale = scale;
			_retriever = retriever;
		}

		protected override Brush GetBackground(IRow row)
		{
			float value;
			if (!_retriever.TryGetValue(row, out value))
			{
				return null;
			}
			var brush = new SolidColorBrush(_scale.ColorMap.GetColor(value));
			brush.Freeze();
			return brush;
		}
	}

	/// <summary>
	/// Bold type for true.
	/// </summary>
	internal class BoldConverter : IValueConverter
	{
		public static readonly BoldConverter Instance = new BoldConverter();

		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			return value is bool && (bool)value ? FontWeights.Bold : FontWeights.Normal;
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			throw new NotSupportedException();
		}
	}

	/// <summary>
	/// Drawing constants of table cells.
	/// </summary>
	public static class TableConstants
	{
		public static readonly Brush CellBorderBrush = Freeze(new SolidColorBrush(Color.FromRgb(0xD0, 0xD0, 0xD0)));

		public static readonly Typeface CellTypeFace = new Typeface(new FontFamily("Segoe UI"), FontStyles.Normal, FontWeights.Normal, FontStretches.Normal);

		internal static readonly Brush PassBrush = Freeze(new SolidColorBrush(Color.FromArgb(0x60, 0x66, 0xCC, 0x66)));

		internal static readonly Brush FailBrush = Freeze(new SolidColorBrush(Color.FromArgb(0x60, 0xFF, 0x55, 0x55)));

		private static Brush Freeze(Brush brush)
		{
			brush.Freeze();
			return brush;
		}
	}
}
