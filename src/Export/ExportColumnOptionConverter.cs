/*
 * Turns an ExportColumnOption value into the label text shown for it, for use as a WPF binding
 * converter. Null, any other type and any unlisted enum value all yield an empty string.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace TACViewerLibrary.Export
{
    public class ExportColumnOptionConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value != null && value is ExportColumnOption)
            {
                switch ((ExportColumnOption) value)
                {
                    case ExportColumnOption.ColumnsOnly:
                        return @"Columns Only";
                    case ExportColumnOption.SampleSignalsOnly:
                        return @"Sample Signals Only";
                    case ExportColumnOption.BothColumnsAndSignals:
                        return @"Columns + Sample Signals";
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// Hands the value back unchanged, so a label is not mapped back to an enum value.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value;
        }
    }
}
