using System;
using System.Globalization;
using TACLibrary;

namespace TACResources.Table
{
	/// <summary>
	/// Turns a column value into its display text: numbers rounded (or with all their precision), yes/no as "True"/"False".
	/// </summary>
	public class ColumnStringConverter
	{
		private readonly bool _includeAllPrecision;

		public ColumnStringConverter(bool includeAllPrecision)
		{
			_includeAllPrecision = includeAllPrecision;
		}

		public virtual string ConvertToString(object value)
		{
			if (value is float || value is double)
			{
				double number = Convert.ToDouble(value, CultureInfo.InvariantCulture);
				return _includeAllPrecision ? ((IFormattable)value).ToString("R", CultureInfo.CurrentCulture) : Utils.RoundDoubleToString(number);
			}
			return Convert.ToString(value, CultureInfo.CurrentCulture);
		}
	}

	/// <summary>
	/// Shows a pass/fail value as "Pass" or "Out".
	/// </summary>
	public class PassOutColumnStringConverter : ColumnStringConverter
	{
		public static ColumnStringConverter Instance { get; } = new PassOutColumnStringConverter();

		private PassOutColumnStringConverter()
			: base(false)
		{
		}

		public override string ConvertToString(object value)
		{
			return value is bool ? ((bool)value ? "Pass" : "Out") : base.ConvertToString(value);
		}
	}
}
