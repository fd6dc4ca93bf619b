/*
 * Carries the watch tree nodes selected for a context menu action and picks the value an action
 * works on. The single-value accessors require exactly one qualifying node. The first-value
 * accessors take the first node whose first value is a DebugValue. The ExpressionTextAndValue
 * getters wrap either result together with the shared SolvaVexContext.
 */
using DebuggerShared.Visualizer.Factory;
using DebuggerShared.Visualizer.ContextMenuProvider.Factory;
using SolvaVex.DebuggerSharedPro.Visualizer.WatchTree.Model;
using System.Collections.Generic;
using System.Linq;
using SolvaVex.Infrastructure.DataValues;
using DebuggerShared;
using JetBrains.Annotations;

namespace SolvaVex.DebuggerSharedPro.Visualizer.ContextMenuProvider.Factory
{
public class WatchContextData : ContextData {
		public WatchContextData(SolvaVexContext solvaVexContext, WatchTreeNode node) : this(solvaVexContext, new[] { node }) { }

		public WatchContextData(SolvaVexContext solvaVexContext, IEnumerable<WatchTreeNode> nodes) : base(solvaVexContext)
		{
			SelectedNodes = nodes;
		}

		public IEnumerable<WatchTreeNode> SelectedNodes { get; private set; }

		/// <summary>
		/// Reads the tree from the first selected node, so at least one node must be selected.
		/// </summary>
		public WatchTree.Model.WatchTree Tree => SelectedNodes.First().Tree;

		public WatchTreeNode GetSingleNodeOrNull()
		{
			// Only using nodes that contain single debug values as nodes that contain multiple values don't support the feature.
			return SelectedNodes.Count(HasSingleDebugValue) != 1 ? null : SelectedNodes.FirstOrDefault(HasSingleDebugValue);
		}

		public WatchTreeNode GetFirstNodeOrNull()
		{
			//in more than one value node, the first value will be used.
			return SelectedNodes.Count(HasAnyDebugValue) < 1 ? null : SelectedNodes.FirstOrDefault(HasAnyDebugValue);
		}

		public IDataValue GetSingleValueOrNull()
		{
			var node = GetSingleNodeOrNull(); ;
			// A node returned by GetSingleNodeOrNull has exactly one value, so index 0 is that
			// value.
			return node?.Values[0].ObjectValue;
		}

		public IDataValue GetFirstValueOrNull()
		{
			var node = GetFirstNodeOrNull();
			return node?.Values[0].ObjectValue;
		}

		[CanBeNull]
		public ExpressionTextAndValue GetSingleExpressionTextAndValue()
		{
			return ExpressionTextAndValue.FromDebugValue(GetSingleValueOrNull(), SolvaVexContext);
		}

		[CanBeNull]
		public ExpressionTextAndValue GetFirstExpressionTextAndValue()
		{
			return ExpressionTextAndValue.FromDebugValue(GetFirstValueOrNull(), SolvaVexContext);
		}

		private static bool HasSingleDebugValue(WatchTreeNode node)
		{
			return node.Values.Length == 1 && node.Values[0].ObjectValue is DebugValue;
		}

		private static bool HasAnyDebugValue(WatchTreeNode node)
		{
			// Unlike HasSingleDebugValue, extra values are allowed; only the first must be a
			// DebugValue.
			return node.Values.Length >= 1 && node.Values[0].ObjectValue is DebugValue;
		}
	}
}
