/*
 * Casts every bound value to bool, so a value that is not a bool throws, and applies None with an
 * identity predicate to the results; conversion back writes nothing.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows.Data;
using SolvaVex.Infrastructure.ExtensionMethods;

namespace SolvaVex.DebuggerSharedPro.Visualizer.PredictEndOfMethod.Converters
{
    public class MultiBooleanToNoneConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            return values.Select(value => (bool) value)
                         .None(value => value);
        }

        /// <summary>
        /// Built from the target types of the first call and reused for every later ConvertBack.
        /// </summary>
        private object[] _doNothingBinding;

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            return _doNothingBinding ?? (_doNothingBinding = targetTypes.Select(_ => Binding.DoNothing).ToArray());
        }
    }
}
