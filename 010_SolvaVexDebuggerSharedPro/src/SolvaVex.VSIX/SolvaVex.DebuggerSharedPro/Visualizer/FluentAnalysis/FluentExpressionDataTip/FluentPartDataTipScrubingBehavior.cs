/*
 * Drives index scrubbing and the data-tip window for one fluent-query part, attached to an element
 * whose DataContext is a FluentExpressionPartViewModel. OnAttached resolves the orchestrator, part
 * state, shared data-tip state and window factory from the component model, and ties disposal to
 * the view model's Disposing event. UpdateIndex selects the part if needed and then moves either
 * its source index or its destination index by a delta. It clamps the new index, asks the selected
 * graph analyzer for the matching node identifiers and passes them to the orchestrator. Which
 * index moves depends on the shared state's record of the selected part and tree.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using DebuggerShared.Extension_Methods;
using DebuggerShared.Services;
using SolvaVex.DebuggerSharedPro.Behaviors;
using SolvaVex.DebuggerSharedPro.Hud.Implementation.FluentAnalysis.Model;
using SolvaVex.DebuggerSharedPro.Hud.Implementation.FluentAnalysis.Parts;
using SolvaVex.DebuggerSharedPro.Hud.Implementation.FluentAnalysis.Services;
using SolvaVex.DebuggerSharedPro.Visualizer.FluentAnalysis.GraphAnalyzer;

namespace SolvaVex.DebuggerSharedPro.Visualizer.FluentAnalysis.FluentExpressionDataTip
{
    public class FluentPartDataTipScrubbingBehavior : ScrubbingBehaviorWithWindow
    {
        private IFluentExpressionOrchestrator _fluentOrchestrator;
        private IFluentPartState _fluentPartState;
        private FluentPartDataTipSharedState _fluentPartDataTipSharedState;
        private FluentPartDataTipWindowFactory _dataTipPositionCalculator;

        protected override void OnAttached()
        {
            base.OnAttached();
            // Node is the part's whole query, or null when the DataContext is not a part view
            // model.
            Node = AssociatedViewModelPart?.EntireLinqQuery;
            _fluentOrchestrator = VisualStudioServices.ComponentModel.GetService<IFluentExpressionOrchestrator>();
            _fluentPartState = VisualStudioServices.ComponentModel.GetService<IFluentPartState>();
            _fluentPartDataTipSharedState = VisualStudioServices.ComponentModel.GetService<FluentPartDataTipSharedState>();
            _dataTipPositionCalculator = VisualStudioServices.ComponentModel.GetService<FluentPartDataTipWindowFactory>();

            // DisposeInternal removes this handler, whichever path starts the disposal.
            AssociatedViewModel.Disposing += AssociatedViewModelOnDisposing;
        }

        private void AssociatedViewModelOnDisposing(object sender, EventArgs eventArgs)
        {
            Dispose();
        }

        private FluentExpressionPartViewModel AssociatedViewModel => AssociatedObject?.DataContext as FluentExpressionPartViewModel;

        private FluentPart AssociatedViewModelPart => AssociatedViewModel?.FluentPart;

        /// <summary>
        /// Does nothing once disposal has begun or while the fluent part state is inactive.
        /// </summary>
        protected override void UpdateIndex(int indexDelta)
        {
            if (DisposedOrDisposing)
            {
                return;
            }
            if (!_fluentPartState.Active)
            {
                return;
            }
            if (!AssociatedViewModelPart.IsSelected)
            {
                _fluentOrchestrator.UpdateSelectedPart(AssociatedViewModelPart);
            }
            if (NeedToUpdateSourceIndex())
            {
                UpdateConsumedIndex(indexDelta);
            }
            else
            {
                UpdateProducedIndex(indexDelta);
            }
        }

        protected override Task<bool> ShowToolTipWindow()
        {
            if (DisposedOrDisposing)
            {
                return Task.FromResult(false); 
            }
            // The tip is anchored at the first end of Connection, converted to screen coordinates;
            // the factory's bool is returned as an already completed task.
            var p = new Point(Connection.X1, Connection.Y1);
            var toDataTipLocationOnScreen = Connection.PointToScreen(p);
            var show = _dataTipPositionCalculator.ShowWindow(AssociatedViewModelPart, AssociatedObject, toDataTipLocationOnScreen, HandleKeyPressed, IsEligibleToCloseDataTip, OnDataTipClosed);
            return Task.FromResult(show);
        }

        /// <summary>
        /// The source index moves only when the shared state names this exact part and records
        /// true; a different part or a null flag falls back to the destination index.
        /// </summary>
        private bool NeedToUpdateSourceIndex()
        {
            if (_fluentPartDataTipSharedState.SelectedPart == AssociatedViewModelPart)
            {
                if (_fluentPartDataTipSharedState.SourceTreeSelected.HasValue)
                {
                    return _fluentPartDataTipSharedState.SourceTreeSelected.Value;
                }
            }
            return false;
        }

        private void UpdateConsumedIndex(int indexDelta)
        {
            if (AssociatedViewModel == null)
            {
                return;
            }
            if (!AssociatedViewModel.IsSelected)
            {
                _fluentOrchestrator.UpdateSelectedPart(AssociatedViewModelPart);
            }
            if (AssociatedViewModelPart.SourceIndex != null)
            {
                var currentSourceIndex = CalculateNewSourceIndex(indexDelta);
                var consumedNodeIdentifier = _fluentPartState.GetOrCeateSelectedLinqGraphAnalyzer().GetConsumedNodeIdentifier(AssociatedViewModelPart.OperationIndex, currentSourceIndex);
                // For the first operation, when the consumed node belongs to operator 0, the same
                // lambda index is sent as both the source and the destination index.
                if (AssociatedViewModelPart.OperationIndex == 0 && consumedNodeIdentifier?.OperatorIndex == 0)
                {
                    _fluentOrchestrator.UpdateSelectedIndexesForSelectedPart(consumedNodeIdentifier?.IndexInOperatorLambda, consumedNodeIdentifier, consumedNodeIdentifier?.IndexInOperatorLambda);
                }
                else
                {
                    // Otherwise the destination is the first node the analyzer links as produced
                    // from the consumed one; both stay null when nothing is consumed.
                    NodeIdentifier producedVarNodeIdentifier = null;
                    if (consumedNodeIdentifier != null)
                    {
                        producedVarNodeIdentifier =
                            _fluentPartState.GetOrCeateSelectedLinqGraphAnalyzer()
                                .GetOperationFirstDestinationIdentifier(consumedNodeIdentifier);
                    }
                    _fluentOrchestrator.UpdateSelectedIndexesForSelectedPart(consumedNodeIdentifier?.IndexInOperatorLambda, 
                        consumedNodeIdentifier, producedVarNodeIdentifier?.IndexInOperatorLambda);
                }
            }
        }

        /// <summary>
        /// Clamps the moved index to at least 0 and below the count of the part feeding this one,
        /// or its own count for operation 0; e.g. index 3, delta 5 and previous count 6 give 5. A
        /// null count compares false, so no upper clamp applies.
        /// </summary>
        private int CalculateNewSourceIndex(int indexDelta)
        {
            var currentSourceIndex = AssociatedViewModelPart.SourceIndex.Value + indexDelta;
            if (currentSourceIndex < 0)
            {
                currentSourceIndex = 0;
            }
            if (AssociatedViewModelPart.OperationIndex == 0 && 
                AssociatedViewModelPart.DestinationCount <= currentSourceIndex)
            {
                return AssociatedViewModelPart.DestinationCount.Value - 1;
            }
            var previousPart = _fluentPartState.GetPreviousPart(AssociatedViewModelPart);
            if (previousPart != null && previousPart.DestinationCount <= currentSourceIndex)
            {
                return previousPart.DestinationCount.Value - 1;
            }
            return currentSourceIndex;
        }

        private void UpdateProducedIndex(int indexDelta)
        {
            if (AssociatedViewModel == null)
            {
                return;
            }
            if (!AssociatedViewModel.IsSelected)
            {
                _fluentOrchestrator.UpdateSelectedPart(AssociatedViewModelPart);
            }
            if (AssociatedViewModelPart.DestinationCount != null)
            {
                // A count of zero is skipped, so the clamp in CalculateNewDestinationIndex never
                // yields -1.
                if (0 < AssociatedViewModelPart.DestinationCount)
                {
                    var newDestinationIndex = CalculateNewDestinationIndex(indexDelta);
                    var producedNodeIdentifier = _fluentPartState.GetOrCeateSelectedLinqGraphAnalyzer().GetProducedNodeIdentifier(AssociatedViewModelPart.OperationIndex, newDestinationIndex);
                    NodeIdentifier consumedVarNodeIdentifier = null;
                    if (producedNodeIdentifier != null)
                    {
                        // The source side is the first source node the analyzer links to the
                        // produced node.
                        consumedVarNodeIdentifier =
                            _fluentPartState.GetOrCeateSelectedLinqGraphAnalyzer().GetOperationFirstSourceIdentifier(producedNodeIdentifier);
                    }
                    _fluentOrchestrator.UpdateSelectedIndexesForSelectedPart(consumedVarNodeIdentifier?.IndexInOperatorLambda, 
                        producedNodeIdentifier, producedNodeIdentifier?.IndexInOperatorLambda);
                }
            }
        }

        /// <summary>
        /// With no current index the scrub starts at 0; otherwise the index is clamped to
        /// 0..count-1, e.g. index 2 with delta -5 gives 0.
        /// </summary>
        private int CalculateNewDestinationIndex(int indexDelta)
        {
            if (AssociatedViewModelPart.DestinationIndex == null)
            {
                return 0;
            }
            var currentProducedVarIndex = AssociatedViewModelPart.DestinationIndex.Value + indexDelta;
            if (currentProducedVarIndex < 0)
            {
                currentProducedVarIndex = 0;
            }
            if (AssociatedViewModelPart.DestinationCount <= currentProducedVarIndex)
            {
                currentProducedVarIndex = AssociatedViewModelPart.DestinationCount.Value - 1;
            }
            return currentProducedVarIndex;
        }

        protected override void DisposeInternal()
        {
            AssociatedViewModel.Disposing -= AssociatedViewModelOnDisposing;
            base.DisposeInternal();
        }
    }
}
