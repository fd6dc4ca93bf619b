/*
 * Wraps one IDataValue in a one-element array so that a binding expecting a collection of data
 * values can show a single value. The conversion only works in one direction.
 */
using DebuggerShared.Extension_Methods.DotNet_Extensions;
using JetBrains.Annotations;
using SolvaVex.DebuggerSharedPro.Visualizer.WatchTree.Model;
using SolvaVex.DebuggerSharedPro.Visualizer.WatchTree.UI;
using SolvaVex.DebuggerSharedPro.Visualizer.WatchTree.VirtualizedControls;
using SolvaVex.Infrastructure.DataValues;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace SolvaVex.DebuggerSharedPro.Visualizer.ForEach.Control
{
    [ValueConversion(typeof(IDataValue), typeof(IEnumerable<IDataValue>))]
    class ToCollectionOfIDataValueConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A null value casts without error and gives an array holding one null. Any other
            // object that is not an IDataValue makes the cast throw InvalidCastException.
            return new[] {(IDataValue) value};
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
