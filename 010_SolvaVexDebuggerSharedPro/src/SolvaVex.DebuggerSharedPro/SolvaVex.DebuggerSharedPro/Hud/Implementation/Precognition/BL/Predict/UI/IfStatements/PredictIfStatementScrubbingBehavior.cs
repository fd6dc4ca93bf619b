/*
 * Provides the scrubbing behaviour for an if-statement element inside a predicted loop, resolving
 * its view model and that model's parent loop through the element's DataContext. When attached it
 * fetches the shared PredictOrchestrator and DataTipProvider from the component model. Showing the
 * tool-tip window is delegated to the provider, which receives the base class's key,
 * close-eligibility and closed callbacks. Scrubbing shifts the loop's current iteration through
 * the orchestrator.
 */
using System;
using System.Threading.Tasks;
using SolvaVex.DebuggerSharedPro.Behaviors;
using SolvaVex.DebuggerSharedPro.Hud.Implementation.Predict.Model;
using SolvaVex.DebuggerSharedPro.Hud.PartDataTip;
using DebuggerShared.Hud.Implementation.Precognition.PredictEndOfMethod;
using DebuggerShared.Services;
using SafeDebuggerShared.Services.Telemetries;

namespace SolvaVex.DebuggerSharedPro.Visualizer.Predict.PredictDataTip
{
    public class PredictIfStatementScrubbingBehavior: ScrubbingBehaviorWithWindow
    {
        private PredictOrchestrator _predictOrchestrator;
        private DataTipProvider _dataTipProvider;
        private PredictIteratableExpressionViewModel AssociatedViewModel => AssociatedObject?.DataContext as PredictIteratableExpressionViewModel;
        private PredictLoopState AssociatedViewModelPart => AssociatedViewModel?.ParentLoop;
        
        protected override void OnAttached()
        {
            Node = AssociatedViewModelPart?.Node;
            base.OnAttached();
            _predictOrchestrator = VisualStudioServices.ComponentModel.GetService<PredictOrchestrator>();
            _dataTipProvider = VisualStudioServices.ComponentModel.GetService<DataTipProvider>();
        }

        protected override async Task<bool> ShowToolTipWindow()
        {
            return await _dataTipProvider.ShowWindowOnIfStatement(AssociatedViewModel, AssociatedObject,
                HandleKeyPressed, IsEligibleToCloseDataTip,OnDataTipClosed);
        }
        
        protected override void UpdateIndex(int indexDelta)
        {
            // This loop is made the selected part first, because the iteration update that follows
            // applies to whichever part is selected.
            _predictOrchestrator.UpdateSelectedPart(AssociatedViewModelPart);
            var newIteration = AssociatedViewModelPart.CurrentIterationOneBased + indexDelta;
            // The new iteration is clamped to the range 0 to TotalIterationsOneBased. For example,
            // current 3 of 5 with a delta of +4 gives 7, which is clamped to 5; a delta of -5
            // gives -2, which is clamped to 0.
            newIteration = Math.Max(newIteration, 0);
            newIteration = Math.Min(newIteration, AssociatedViewModelPart.TotalIterationsOneBased);
            _predictOrchestrator.UpdateCurrentIterationForSelectedPart(newIteration, TelemetryAction.ScrubbingIfStatement);
        }
    }
}
