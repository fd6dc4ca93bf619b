/*
 * Shows the compare button only when the bound watch context has exactly one selected node in
 * compare mode, that node has differing text across its columns, and it shows no more than two
 * values. Every other case collapses the button, including a null value or a value of another
 * type.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using Microsoft.CodeAnalysis;
using DebuggerShared.Extension_Methods;
using SolvaVex.DebuggerSharedPro.Visualizer.ContextMenuProvider.Factory;
using SolvaVex.DebuggerSharedPro.Visualizer.WatchTree.Model;
using WatchTreeNode = SolvaVex.DebuggerSharedPro.Visualizer.WatchTree.Model.WatchTreeNode;

namespace SolvaVex.DebuggerSharedPro.Visualizer.WatchTree.UI.Converters
{
	public class CompareButtonVisibilityConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			var context = value as WatchContextData;
			if (context == null)
				return Visibility.Collapsed;

			var nodesInCompareMode = context.SelectedNodes
				.Select(node => node)
				.Where(node => node.IsInCompareMode)
				.ToList();

			if (nodesInCompareMode.Count != 1)
				return Visibility.Collapsed;

			var compareNode = nodesInCompareMode[0];

			if (!compareNode.HasDifferentTextInColumns)
				return Visibility.Collapsed;

			// Example: a node that shows three values stays collapsed even when its column texts
			// differ.
			if (compareNode.GetValuesShownInNode().Count() > 2)
				return Visibility.Collapsed;

            return Visibility.Visible;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
