using System;
using DebuggerShared.Commands;
using DebuggerShared.Services.ErrorNotification;
using SolvaVex.DebuggerSharedPro.Visualizer.ForEach;
using SolvaVex.DebuggerSharedPro.Visualizer.WatchTree.Model;
using System.ComponentModel.Composition;
using SafeDebuggerShared.Services.Telemetries;
using SolvaVex.DebuggerSharedPro.Visualizer.ContextMenuProvider.Factory;

namespace SolvaVex.DebuggerSharedPro.Commands.Foresee
{
    /// <summary>
    /// Shared MEF part, so one instance serves every watch context and it keeps no per-invocation
    /// state.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export]
    public class SkipToIterationCommand : OzCommand<WatchContextData>
    {
        private readonly SkipToIterationController _skipToIterationController;
        private readonly ForEachVisualizationController _foreachController;

        [ImportingConstructor]
        public SkipToIterationCommand(ForEachVisualizationController foreachController, SkipToIterationController skipToIterationController)
        {
            try
            {
                _foreachController = foreachController;
                _skipToIterationController = skipToIterationController;
            }
            catch (Exception e)
            {
                ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI("Error in MEF ctor", e, WarnOrErrorLevel.Error);
            }
        }

        public override TelemetryAction GetTelemetryAction(WatchContextData context)
        {
            return TelemetryAction.WatchContextMenu_SkipToItem;
        }

        /// <summary>
        /// Enabled only when the selection is a single ExpressionTreeNode and the controller
        /// accepts that node's index within the root for the foreach statement currently being
        /// viewed.
        /// </summary>
        protected override bool CanExecuteImpl(WatchContextData context)
        {
            var singleNode = context.GetSingleNodeOrNull() as ExpressionTreeNode;
            return singleNode != null && _skipToIterationController.CanSkipToIteration(_foreachController.GetCurrentlyViewedForeachStatement(), singleNode.IndexWithinRoot);
        }

        /// <summary>
        /// Reads the viewed foreach statement and the node index again. These are the same inputs
        /// that CanExecuteImpl checked.
        /// </summary>
        protected override void ExecuteImpl(WatchContextData context)
        {
            var singleNode = (ExpressionTreeNode) context.GetSingleNodeOrNull();
            _skipToIterationController.SkipToIteration(_foreachController.GetCurrentlyViewedForeachStatement(), singleNode.IndexWithinRoot);
        }
    }
}
