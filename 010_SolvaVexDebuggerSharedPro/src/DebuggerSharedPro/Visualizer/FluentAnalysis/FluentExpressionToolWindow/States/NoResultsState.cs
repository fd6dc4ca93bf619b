/*
 * Represents the fluent results window when there is nothing to show: ShowResults clears all three
 * tree item counts and switches the display to Empty, and every selection and node-click hook does
 * nothing.
 */
namespace SolvaVex.DebuggerSharedPro.Visualizer.FluentAnalysis.FluentExpressionToolWindow.States
{
    internal class NoResultsState : OperationResultsBaseState
    {
        public NoResultsState(FluentExpressionResultsViewModel expressionResultsViewModel) :
            base(expressionResultsViewModel)
        {
        }

        internal override NavigationVisualizationInfo GetConsumedNavigationInfo()
        {
            return null;
        }

        internal override NavigationVisualizationInfo GetProducedNavigationInfo()
        {
            return null;
        }

        public override void OnDestinationNodeSelected(object node)
        {
        }

        public override void OnProjectedNodeSelected(object node)
        {
        }

        public override void OnSourceNodeSelected(object node)
        {
        }

        protected override void SetConsumedSelectionInternal(int consumedIndex,
                                                             NavigationVisualizationInfo navigationInfo = null)
        {
        }

        protected override void SetProducedSelectionInternal(int producedIndex,
                                                             NavigationVisualizationInfo navigationInfo = null)
        {
        }

        /// <summary>
        /// Never defers, so SetConsumedSelection or SetProducedSelection from the base class run at
        /// once into the empty overrides and replace any pending deferred action with a no-op.
        /// </summary>
        protected override bool ShouldDifferedSelection()
        {
            return false;
        }

        public override void ShowResults()
        {
            // All three counts are nulled because no tree has items in this state; the watch
            // contents are not touched, only the counts and the display type change.
            ExpressionResultsViewModel.SelectedSourceTreeItemsCount = null;

            ExpressionResultsViewModel.SelectedProjectionTreeItemsCount = null;

            ExpressionResultsViewModel.SelectedDestinationTreeItemsCount = null;
            ExpressionResultsViewModel.ResultDisplayType = FluentExpressionResultDisplayType.Empty;
        }

        /// <summary>
        /// Nothing to clear, since ShowResults in this state assigns no data values.
        /// </summary>
        public override void ClearData()
        {
        }
    }
}
