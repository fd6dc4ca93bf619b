/*
 * Drives scrubbing over a predicted loop expression. The attached element's data context is an
 * iteratable expression view model, and the behavior tracks whether that model's data tip is open
 * and opens it through the data tip provider. Scrub deltas become a clamped iteration number sent
 * to the orchestrator. Services are fetched in OnAttached, so ShowToolTipWindow and UpdateIndex
 * rely on attachment having run first.
 */
using System;
using System.Threading.Tasks;
using SolvaVex.DebuggerSharedPro.Behaviors;
using SolvaVex.DebuggerSharedPro.Hud.Implementation.Predict.Model;
using SolvaVex.DebuggerSharedPro.Hud.PartDataTip;
using DebuggerShared.Hud.Implementation.Precognition.PredictEndOfMethod;
using DebuggerShared.Services;
using SafeDebuggerShared.Services.Telemetries;
using PartDataTipService = SolvaVex.DebuggerSharedPro.Hud.PartDataTip.PartDataTipService;

namespace SolvaVex.DebuggerSharedPro.Visualizer.Predict.PredictDataTip
{
    public class PredictIteratableDataTipScrubbingBehavior : ScrubbingBehaviorWithWindow
    {
        private PredictOrchestrator _predictOrchestrator;
        private DataTipProvider _dataTipProvider;
        private PredictIteratableExpressionViewModel AssociatedViewModel => AssociatedObject?.DataContext as PredictIteratableExpressionViewModel;
        private PredictLoopState AssociatedViewModelPart => AssociatedViewModel?.ParentLoop;

        protected override void OnAttached()
        {
            // Node is set before base.OnAttached so the base sees the loop's node; it is null when
            // the data context is not the expected view model.
            Node = AssociatedViewModelPart?.Node;
            base.OnAttached();
            // Restores the open flag when the data tip was opened on this same expression object,
            // compared by reference.
            AssociatedViewModel.IsDataTipOpen = ReferenceEquals(AssociatedViewModel.ExpressionWithValue.Expression,
                DataTipProvider.OpenedOn);
            if (AssociatedViewModel.IsDataTipOpen)
            {
                CreateLineConnector();
            }
            _predictOrchestrator = VisualStudioServices.ComponentModel.GetService<PredictOrchestrator>();
            _dataTipProvider = VisualStudioServices.ComponentModel.GetService<DataTipProvider>();
        }
        
        protected override void OnDataTipClosed()
        {
            base.OnDataTipClosed();
            AssociatedViewModel.IsDataTipOpen = false;
        }
        protected override async Task<bool> ShowToolTipWindow()
        {
            var openDataTip = await _dataTipProvider.ShowWindowOnIteratablePredictPart(AssociatedViewModel, AssociatedObject,
                HandleKeyPressed, IsEligibleToCloseDataTip, OnDataTipClosed);
            if (openDataTip)
            {
                AssociatedViewModel.IsDataTipOpen = true;
            }

            return openDataTip;
        }

        protected override void UpdateIndex(int indexDelta)
        {
            
            // Selects this loop first so the following iteration update applies to it.
            _predictOrchestrator.UpdateSelectedPart(AssociatedViewModelPart);
            var newIteration = AssociatedViewModelPart.CurrentIterationOneBased + indexDelta;
            // Clamps to 0..total: current 3 with delta -5 gives -2, clamped to 0; with total 10,
            // current 9 and delta +4 gives 13, clamped to 10.
            newIteration = Math.Max(newIteration, 0);
            newIteration = Math.Min(newIteration, AssociatedViewModelPart.TotalIterationsOneBased);
            _predictOrchestrator.UpdateCurrentIterationForSelectedPart(newIteration, TelemetryAction.ScrubbingIteratable);
        }

        protected override void CloseExistingDataTipIfNeeded()
        {
            // Closes the open data tip only when it belongs to a different expression.
            if (!ReferenceEquals(AssociatedViewModel.ExpressionWithValue.Expression,
                DataTipProvider.OpenedOn))
            {
                PartDataTipService.CloseDataTipIfOpen();
            }
        }
    }
}
