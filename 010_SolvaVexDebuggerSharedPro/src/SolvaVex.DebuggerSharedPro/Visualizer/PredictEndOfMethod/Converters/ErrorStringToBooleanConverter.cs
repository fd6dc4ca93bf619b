/*
 * Turns a bound error value into a flag that is true only when its ToString text is non-null and
 * not whitespace; null gives false, and conversion back is ignored.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace SolvaVex.DebuggerSharedPro.Visualizer.PredictEndOfMethod.Converters
{
    public class ErrorStringToBooleanConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return !string.IsNullOrWhiteSpace(value?.ToString());
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return Binding.DoNothing;
        }
    }
}
