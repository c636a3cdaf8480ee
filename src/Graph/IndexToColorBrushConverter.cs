/*
 * Lets bindings turn an integer index into a brush from ResourceUtils.IndexToBrush2; any other
 * input gives null, and converting back always gives null.
 */
using System;
using System.Windows.Data;
using TACResources;

namespace TACViewerLibrary.Graph
{
    public class IndexToColorBrushConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value != null && value is int)
                return TACResources.ResourceUtils.IndexToBrush2((int)value);
            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return null;
        }
    }
}
