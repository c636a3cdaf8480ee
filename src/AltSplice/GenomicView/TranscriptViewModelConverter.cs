/*
 * Converts a TranscriptVM to whether it has an identifier for the TranscriptDisplayMode passed as
 * converter parameter. Any other value or parameter yields false, and ConvertBack always returns
 * null.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace TACViewerLibrary.AltSplice.GenomicView
{
    class TranscriptViewModelConverter : IValueConverter
    {

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var tvm = value as TranscriptVM;
            if ((tvm != null) && (parameter is TranscriptDisplayMode))
            {
                return tvm.CheckID((TranscriptDisplayMode)parameter);
            }
            return false;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }
    }
}
