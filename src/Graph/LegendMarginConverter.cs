/*
 * Turns an axis range into a Thickness sized by the text of its Max value. Convert measures that
 * value as size 11 Segoe UI text and returns a left margin of half its width plus 3, rounded, with
 * a fixed top of 20, right of 7 and bottom of 0. Input that is not a range gives null.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;
using TACLibrary;
using TACResources.Graph;

namespace TACViewerLibrary.Graph
{
    public class LegendMarginConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value != null && value is GraphRange)
            {
                GraphRange graphRange = (GraphRange)value;

                // The parameter "log2" first maps both ends through Utils.LogToLinear, as the
                // scale controls do with ConvertToLinear.
                if (parameter as string == "log2")
                {
                    graphRange = new GraphRange(Utils.LogToLinear((float)graphRange.Min), Utils.LogToLinear((float)graphRange.Max));
                }

                FormattedText maxText = new FormattedText(
                    Utils.RoundDoubleToString(graphRange.Max), //value
                    System.Globalization.CultureInfo.CurrentUICulture, //culture
                    FlowDirection.LeftToRight, //flow direction
                    new Typeface(new FontFamily("Segoe UI"),
                                    FontStyles.Normal,
                                    FontWeights.Normal,
                                    FontStretches.Normal),
                    11,
                    Brushes.Black,
                    null,
                    TextFormattingMode.Display);

                // Example: a Max label 30 pixels wide gives a left margin of 18.
                return new Thickness(Math.Round(maxText.Width / 2 + 3), 20, 7, 0);
            }
            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return value;
        }
    }
}
