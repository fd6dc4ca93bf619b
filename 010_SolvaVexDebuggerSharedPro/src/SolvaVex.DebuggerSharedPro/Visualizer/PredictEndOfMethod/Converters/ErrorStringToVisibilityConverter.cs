/*
 * Maps a bound error value to Visible when its text has non-whitespace content and to Collapsed
 * otherwise, so a null or blank message hides the element; conversion back is ignored.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace SolvaVex.DebuggerSharedPro.Visualizer.PredictEndOfMethod.Converters
{
    public class ErrorStringToVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return !string.IsNullOrWhiteSpace(value?.ToString()) ? Visibility.Visible : Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return Binding.DoNothing;
        }
    }
}
