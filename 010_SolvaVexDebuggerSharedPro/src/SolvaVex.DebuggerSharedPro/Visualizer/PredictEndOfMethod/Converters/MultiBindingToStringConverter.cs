/*
 * Builds the prediction status label from three bound values, read in the order on, in progress
 * and faulted.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows.Data;

namespace SolvaVex.DebuggerSharedPro.Visualizer.PredictEndOfMethod.Converters
{
    public class MultiBindingToStringConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // If any of the first three values is not a bool the label is N\A; a fault outranks
            // progress, which outranks the on/off text, so faulted and processing both true gives
            // "Error".
            if (!((values[0] is bool isPredictOn) &&
                (values[1] is bool isProcessing) &&
                (values[2] is bool isPredictFaulted)))
                return "N\\A";
            if (isPredictFaulted)
                return "Error";
            if (isProcessing)
                return "Predict in Progress";

            var predictStatus = isPredictOn ? "On" : "Off";
            return $"Predict is {predictStatus}";
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            // One DoNothing per target, so nothing is written back to any source.
            return Enumerable.Range(0, targetTypes.Length).Select(_ => Binding.DoNothing).ToArray();
        }
    }
}
