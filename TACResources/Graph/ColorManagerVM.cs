using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;
using TACResources.ColorScale;
using TACResources.Table;

namespace TACResources.Graph
{
	/// <summary>
	/// Colours rows by one column. A numeric column goes through a red (high) to green (low)
	/// colour scale over the valid rows' value range, which the user can configure; a text column
	/// gives each distinct value its own colour in the order the values are first met. Rows
	/// without a value, or not valid, are grey.
	/// </summary>
	public class ColorManagerVM
	{
		private static readonly Color _noValueColor = Colors.Gray;
		private readonly Func<RowVM, bool> _isRowValid;
		private readonly IValueRetriever<float> _numbers;
		private readonly IValueRetriever<string> _texts;
		private readonly Dictionary<string, Color> _colorByText = new Dictionary<string, Color>();

		internal ColorManagerVM(ColumnVM column, IEnumerable<RowVM> rows, Func<RowVM, bool> isRowValid)
		{
			_isRowValid = isRowValid;
			if (!column.IsNumericColumn)
			{
				_texts = column.GetStringValueRetriever();
				return;
			}

			_numbers = column.GetFloatValueRetriever();
			float min = float.MaxValue, max = float.MinValue;
			foreach (var row in rows)
			{
				float value;
				if (IsValid(row) && _numbers.TryGetValue(row, out value) && !float.IsNaN(value) && !float.IsInfinity(value))
				{
					min = Math.Min(min, value);
					max = Math.Max(max, value);
				}
			}
			if (min > max)
			{
				min = 0;
				max = 1;
			}
			min = FloatColorScaleVM.RoundToNiceNumber(min);
			max = FloatColorScaleVM.RoundToNiceNumber(max, true);
			ColorScale = new FloatColorScaleVM(ResourceUtils.UpRegulatedColor, Colors.LightGray, ResourceUtils.DownRegulatedColor, 0.5f, true, true, true, min, max, min, max);
		}

		/// <summary>
		/// The scale of a numeric column; null for a text column.
		/// </summary>
		internal FloatColorScaleVM ColorScale { get; }

		/// <summary>
		/// Only a numeric column's scale can be configured.
		/// </summary>
		public bool CanConfig => ColorScale != null;

		public void ConfigureColor()
		{
			ColorScale?.ConfigureCommand.Execute(null);
		}

		public Color GetColor(RowVM row)
		{
			if (!IsValid(row))
				return _noValueColor;

			if (ColorScale != null)
			{
				float number;
				return _numbers.TryGetValue(row, out number) && !float.IsNaN(number) ? ColorScale.ColorMap.GetColor(number) : _noValueColor;
			}

			string text;
			if (!_texts.TryGetValue(row, out text) || string.IsNullOrEmpty(text))
				return _noValueColor;
			Color color;
			if (!_colorByText.TryGetValue(text, out color))
			{
				color = ResourceUtils.IndexToColor2(_colorByText.Count);
				_colorByText.Add(text, color);
			}
			return color;
		}

		private bool IsValid(RowVM row)
		{
			return _isRowValid == null || _isRowValid(row);
		}
	}
}
