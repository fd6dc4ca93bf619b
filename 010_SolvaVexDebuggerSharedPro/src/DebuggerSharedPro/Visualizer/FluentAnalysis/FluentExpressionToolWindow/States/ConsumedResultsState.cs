/*
 * Drives the fluent results window for an operation whose results appear as consumed source
 * values. ShowResults pulls the selected part's execution result from the flow execution service.
 * Depending on how many values come back, it fills the source watch and the scalar text, while the
 * projection and destination watches get placeholders. Selections from a clicked source node, from
 * the base class's consumed or produced paths, or from the selected part all land in the source
 * tree. Consumed and produced selections are also reported to the orchestrator with the
 * operation's node identifier. The base class postpones selection while the source tree view model
 * is still null.
 */
using System.Linq;
using DebuggerShared.Extension_Methods;
using SolvaVex.DebuggerSharedPro.Visualizer.WatchTree.Model;
using SolvaVex.Infrastructure.Common.Extension_Methods;
using SolvaVex.Infrastructure.Common.Services;

namespace SolvaVex.DebuggerSharedPro.Visualizer.FluentAnalysis.FluentExpressionToolWindow.States
{
    internal class ConsumedResultsState : OperationResultsBaseState
    {
        public ConsumedResultsState(FluentExpressionResultsViewModel expressionResultsViewModel) : base(expressionResultsViewModel)
        {
        }

        public override void ShowResults()
        {
            // The source item count is nulled on every refresh and is not recomputed by this
            // state.
            ExpressionResultsViewModel.SelectedSourceTreeItemsCount = null;
            var dataValues = ExpressionResultsViewModel.FlowExecutionService
                .GetPartExecutionResult(ExpressionResultsViewModel.SelectedPart);

            // Projection and destination watches always get the one-item missing-value
            // placeholder, since this state shows results only in the source watch and the scalar
            // field.
            ExpressionResultsViewModel.ValuesToShowInProjectionWatchControl = EmptyDataValueForeWatchControl;

            ExpressionResultsViewModel.ValuesToShowInDestinationWatchControl = EmptyDataValueForeWatchControl;
            // The number of values picks the layout: 1 is source only, 2 adds a scalar, 3 adds a
            // second source entry plus a scalar, and 0 or more than 3 clears the data.
            if (1 == dataValues.Length)
            {
                // The first value is always the source and is relabelled "Source" for the watch.
                var sourceDataValue = dataValues[0].ChangeDisplayName("Source");
                ExpressionResultsViewModel.ValuesToShowInSourceWatchControl =
                    new[] { sourceDataValue };
                // With one value there is no scalar, so any previous scalar text is dropped.
                ExpressionResultsViewModel.ScalarResults = null;
                ExpressionResultsViewModel.ResultDisplayType = FluentExpressionResultDisplayType.Source;
            }
            else if (2 == dataValues.Length)
            {
                var sourceDataValue = dataValues[0].ChangeDisplayName("Source");
                ExpressionResultsViewModel.ValuesToShowInSourceWatchControl =
                    new[] { sourceDataValue };
                // The scalar is the text of the primitive value of the second value's first data
                // member, or null when that value has no members; for example a second value whose
                // single member holds 5 gives ScalarResults "5".
                ExpressionResultsViewModel.ScalarResults =
                    dataValues[1].DataMembers.ToList().FirstOrDefault()?.PrimitiveValue.ToString();
                ExpressionResultsViewModel.ResultDisplayType = FluentExpressionResultDisplayType.SourceWithOneResults;
            }
            else if (3 == dataValues.Length)
            {
                var sourceDataValue = dataValues[0].ChangeDisplayName("Source");
                // The middle value is shown beside the source, tagged Masked when its first member
                // is a bool and Unspecialized otherwise.
                var maskedDataValue = dataValues[1].ChangeSpecializedDataValue(GetSpecializedDataValue(dataValues[1]));

                ExpressionResultsViewModel.ValuesToShowInSourceWatchControl =
                    new[] { sourceDataValue, maskedDataValue };
                // As with two values, the scalar comes from the last value's first member.
                ExpressionResultsViewModel.ScalarResults =
                    dataValues[2].DataMembers.ToList().FirstOrDefault()?.PrimitiveValue.ToString();
                ExpressionResultsViewModel.ResultDisplayType = FluentExpressionResultDisplayType.SourceWithOneResults;
            }
            else if (3 < dataValues.Length)
            {
                // More than three values has no layout here, so it is logged and the source and
                // scalar are cleared; ResultDisplayType keeps whatever it held before.
                Logger.SolvaVex.Warn(
                    string.Format("When showing results in Fluent Tool Window, we got {0} data values from debuggee. (more than 3 data values)", dataValues.Length));
                ClearData();
            }
            else
            {
                // Reached only with zero values; cleared the same way, with ResultDisplayType left
                // as it was.
                ClearData();
            }
        }


        public override void OnSourceNodeSelected(object node)
        {
            // Null when no part is selected or the node is not an ExpressionTreeNode; otherwise
            // the node's position among the root's children.
            var nodeIndex = GetNodeIndex(node);
            if (null == nodeIndex)
            {
                return;
            }

            // Calls the internal setter directly, so a click is applied at once without the base
            // class's deferral check.
            SetConsumedSelectionInternal(nodeIndex.Value);
        }

        protected override void SetConsumedSelectionInternal(int consumedIndex, NavigationVisualizationInfo navigationInfo = null)
        {
            // No indexes are passed, so every root child of the source tree loses its highlight
            // before the selection is made.
            HighlightNodes(ExpressionResultsViewModel.SourceTreeViewModel);

            SelectNode(ExpressionResultsViewModel.SourceTreeViewModel, consumedIndex);
            // Maps the operation index and the consumed position to the graph node identifier that
            // the orchestrator records for the selected part.
            var nodeIdentifier =
                ExpressionResultsViewModel.GraphAnalyzer.GetConsumedNodeIdentifier(
                    ExpressionResultsViewModel.SelectedPart.OperationIndex, consumedIndex);

            ExpressionResultsViewModel.FluentOrchestrator.UpdateSelectedIndexesForSelectedPart(consumedIndex, nodeIdentifier, consumedIndex);
        }

        public override void UpdateSelectionBySelectedPart()
        {
            // Without a DestinationIndex nothing is selected; when there is one, the node at that
            // position is picked in the source tree, the only tree this state fills.
            if (!ExpressionResultsViewModel.SelectedPart.DestinationIndex.HasValue)
            {
                return;
            }
            
            SelectNode(ExpressionResultsViewModel.SourceTreeViewModel,
                       ExpressionResultsViewModel.SelectedPart.DestinationIndex.Value);
        }

        public override void ClearData()
        {
            // Resets only the source watch and the scalar; the projection and destination
            // placeholders and the display type are set by ShowResults.
            ExpressionResultsViewModel.ValuesToShowInSourceWatchControl = EmptyDataValueForeWatchControl;
            ExpressionResultsViewModel.ScalarResults = null;
        }

        internal override NavigationVisualizationInfo GetConsumedNavigationInfo()
        {
            return null;
        }

        internal override NavigationVisualizationInfo GetProducedNavigationInfo()
        {
            return null;
        }

        /// <summary>
        /// Destination and projection clicks are ignored because this state fills those watches
        /// with placeholders only.
        /// </summary>
        public override void OnDestinationNodeSelected(object node)
        {
        }

        public override void OnProjectedNodeSelected(object node)
        {
        }

        protected override void SetProducedSelectionInternal(int producedIndex,
                                                             NavigationVisualizationInfo navigationInfo = null)
        {
            // Produced selections also go to the source tree, with all highlights cleared first.
            HighlightNodes(ExpressionResultsViewModel.SourceTreeViewModel);

            SelectNode(ExpressionResultsViewModel.SourceTreeViewModel, producedIndex);

            // Unlike the consumed path, the identifier comes from the produced side of the
            // operation.
            var nodeIdentifier =
                ExpressionResultsViewModel.GraphAnalyzer.GetProducedNodeIdentifier(
                    ExpressionResultsViewModel.SelectedPart.OperationIndex, producedIndex);

            ExpressionResultsViewModel.FluentOrchestrator.UpdateSelectedIndexesForSelectedPart(producedIndex,
                    nodeIdentifier, producedIndex);
        }

        protected override bool ShouldDifferedSelection()
        {
            // While the source tree view model is missing there is nothing to select into, so the
            // base class stores the selection for later instead of running it.
            if (null == this.ExpressionResultsViewModel.SourceTreeViewModel)
                return true;
            return false;
        }
    }
}
