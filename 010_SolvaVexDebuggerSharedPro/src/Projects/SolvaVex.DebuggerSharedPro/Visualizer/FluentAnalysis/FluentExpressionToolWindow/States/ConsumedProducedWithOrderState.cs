/*
 * Shows the consumed/produced view for operators whose results carry an order. It expects four
 * values from the debuggee (source, operator, result order and result) and inherits all selection
 * and connection drawing unchanged. The order column appears beside the result only when the
 * operator did not throw, and the ordered display type is set in every case.
 */
using SolvaVex.Infrastructure.Common.Services;

namespace SolvaVex.DebuggerSharedPro.Visualizer.FluentAnalysis.FluentExpressionToolWindow.States
{
    internal class ConsumedProducedWithOrderState : ConsumedProducedResultsState
    {
        /// <summary>
        /// Display name given to the third value, which is shown next to the result.
        /// </summary>
        public const string ResultOrderColumnTitle = "ResultOrder";

        public ConsumedProducedWithOrderState(FluentExpressionResultsViewModel expressionResultsViewModel) : base(expressionResultsViewModel)
        {
        }

        public override void ShowResults()
        {
            ExpressionResultsViewModel.SelectedSourceTreeItemsCount = null;
            ExpressionResultsViewModel.SelectedDestinationTreeItemsCount = null;
            // load the "Sevice"
            var dataValues = ExpressionResultsViewModel.FlowExecutionService.GetPartExecutionResult(ExpressionResultsViewModel.SelectedPart);
            if (dataValues.Length == 4)
            {
                var sourceDataValue = dataValues[0].ChangeDisplayName("Source");
                var operatorDataValue = dataValues[1].ChangeSpecializedDataValue(GetSpecializedDataValue(dataValues[1]));
                // Index 2 holds the order values and index 3 the result, so the order column comes
                // after Result in the destination control.
                var resultOrderDataValue = dataValues[2].ChangeDisplayName(ResultOrderColumnTitle);
                var resultDataValue = dataValues[3].ChangeDisplayName("Result");
                var operationRepresentation = ExpressionResultsViewModel.GraphAnalyzer.GetOperatorRepresentation(ExpressionResultsViewModel.SelectedPart.OperationIndex);
                ExpressionResultsViewModel.ValuesToShowInSourceWatchControl = new[] { sourceDataValue, operatorDataValue };
                // When GraphAnalyzer reports an exception for this operation, the result is shown
                // without its order column.
                if (operationRepresentation.ExceptionThrown)
                {
                    ExpressionResultsViewModel.ValuesToShowInDestinationWatchControl = new[] { resultDataValue };
                }
                else
                {
                    ExpressionResultsViewModel.ValuesToShowInDestinationWatchControl = new[] { resultDataValue, resultOrderDataValue };
                }
            }
            else if (dataValues.Length != 0 && dataValues.Length != 4)
            {
                // Any count other than 0 or 4 is logged before clearing, while an empty result
                // clears silently.
                Logger.SolvaVex.Warn($"When showing results in Fluent Tool Window, we got {dataValues.Length} data values from debuggee. (need to be 4 values)");
                ClearData();
            }
            else
            {
                ClearData();
            }
            ExpressionResultsViewModel.ResultDisplayType = FluentExpressionResultDisplayType.OrderedSourceWithResults;
        }
    }
}
