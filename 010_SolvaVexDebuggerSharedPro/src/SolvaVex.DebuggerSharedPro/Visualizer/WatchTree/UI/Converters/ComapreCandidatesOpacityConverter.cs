/*
 * Sets how opaque a compare candidate looks next to a watch tree node in a WPF multi-binding. The
 * first bound value is the node and the second is the candidate. The public Convert boxes the
 * double that two private overloads work out. The result is full opacity when either input is
 * missing. The candidate is dimmed to half when the node's first value represents a type, or when
 * the two concrete types are not comparable.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows.Data;
using Microsoft.CodeAnalysis;
using DebuggerShared.Extension_Methods;
using SolvaVex.DebuggerSharedPro.Visualizer.ContextMenuProvider.Factory;
using SolvaVex.DebuggerSharedPro.Visualizer.WatchTree.Model;
using SolvaVex.Infrastructure.DataValues;

namespace SolvaVex.DebuggerSharedPro.Visualizer.WatchTree.UI.Converters
{
    public class ComapreCandidatesOpacityConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
	        return (double) Convert(values);
        }

        private static double Convert(object[] values)
        {
	        // A candidate that is not an IDataValue, including null, keeps full opacity of 1.
	        var compareCandidate = values[1] as IDataValue;
	        if (compareCandidate == null)
		        return 1;

	        return Convert(compareCandidate,
				(values[0] as WatchTreeNode)?.Values.FirstOrDefault());
        }

        private static double Convert(IDataValue compareCandidate, ValuePresentationData mainValuePresentationData)
        {
            if (compareCandidate == null || mainValuePresentationData == null)
                return 1;

            const double compareCandidateOpacityOnColumns = 0.5d;
            if (mainValuePresentationData.ObjectValue.RepresentsType)
                return compareCandidateOpacityOnColumns;

            var mainType = mainValuePresentationData.ObjectValue.GetConcreteType();
            var compareToType = compareCandidate.GetConcreteType();
            return ComparisonCandidateFinder.AreTypesComparable(mainType, compareToType) ? 1 : compareCandidateOpacityOnColumns;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
