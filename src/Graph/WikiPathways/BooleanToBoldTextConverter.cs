/*
 * Maps a bool to FontWeights.Bold or FontWeights.Normal for bindings, and maps back by comparing a
 * FontWeight with Bold.
 */
using System;
using System.Globalization;
using JetBrains.Annotations;
using System.Windows;
using System.Windows.Data;


namespace TACViewerLibrary.Graph.WikiPathways
{
	public class BooleanToBoldTextConverter : IValueConverter
	{
		#region Implementation of IValueConverter

		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			// The value must be a bool; null or any other type makes the cast throw.
			return (bool) value ? FontWeights.Bold : FontWeights.Normal;
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			if (value is FontWeight)
				return (FontWeight) value == FontWeights.Bold;

			return false;
		}

		#endregion
	}
}
