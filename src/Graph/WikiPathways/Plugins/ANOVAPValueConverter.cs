/*
 * Formats p-values for a table column, showing them with six decimals or, when smaller than one
 * millionth, in compact exponent form. Convert accepts double, float or decimal by widening each
 * to double before formatting, and ConvertBack parses text back to a double.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace TACViewerLibrary.Graph.WikiPathways.Plugins
{
    /// <summary>
    /// Numeric format in UI table with p-values.
    /// Uses a more compact format for unusually small p-values.
    /// </summary>
    class ANOVAPValueConverter : IValueConverter
    {
        /// <summary>
        /// Anything that is not one of the three numeric types, null included, is shown as "-"
        /// rather than formatted.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var doubleValue = value as double?;
            if (doubleValue != null)
            {
                return ConvertFromDouble(doubleValue.Value);
            }

            var floatValue = value as float?;
            if (floatValue != null)
            {
                return ConvertFromFloat(floatValue.Value);
            }

            var decimalValue = value as decimal?;
            if (decimalValue != null)
            {
                return ConverFromDecimal(decimalValue.Value);
            }

            return "-";
        }

        private static string ConverFromDecimal(decimal value)
        {
            return ConvertFromDouble(decimal.ToDouble(value));
        }

        private static string ConvertFromFloat(float value)
        {
            return ConvertFromDouble(value);
        }

        private static string ConvertFromDouble(double value)
        {
            // NaN shows as an empty cell. Values below one millionth, including negatives, use
            // exponent form: 0.0000005 gives "5.00E-07", while 0.5 gives "0.500000" under "F6".
            // Formatting uses the current thread culture, not the culture argument.
            return double.IsNaN(value) ? string.Empty : value.ToString(value < 0.000001f ? "0.00E-00" : "F6");
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var stringValue = value as string;
            // Non-string input and unparseable text both come back as NaN, which Convert shows as
            // an empty cell.
            return stringValue != null ? ConvertBackFromString(stringValue) : double.NaN;
        }

        private static double ConvertBackFromString(string value)
        {
            double result;
            return double.TryParse(value, out result) ? result : double.NaN;
        }
    }
}
