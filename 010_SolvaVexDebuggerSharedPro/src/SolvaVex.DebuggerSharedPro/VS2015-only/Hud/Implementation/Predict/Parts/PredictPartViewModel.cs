/*
 * View model for one predicted loop part; it exposes iteration counts and a combined "current \
 * total" label. It listens to the prediction state for iteration changes on the same part, and to
 * the orchestrator for status changes. It re-raises property changes so the bound view refreshes.
 * Both subscriptions go through CreateWeakHandler, each with a callback that removes the handler
 * from its event.
 */
using DebuggerShared.Hud.Implementation.Precognition.PredictEndOfMethod;
using DebuggerShared.Hud.Implementation.Simplify;
using DebuggerShared.Hud.InterLine;
using DebuggerShared.Services;
using SolvaVex.Infrastructure.Common.Events;

namespace SolvaVex.DebuggerSharedPro.Hud.Implementation.Predict.Parts
{
    public class PredictPartViewModel : ObservableObject, IInterlineExpansionModeDecider, IInterlineViewModel
    {
        private readonly PredictOrchestrator _predictOrchestrator;
        /// <summary>
        /// Replaced when an iteration change arrives for the same part id. Every count and label
        /// property reads from it.
        /// </summary>
        private PredictLoopState _loopPart;

        public PredictPartViewModel(PredictOrchestrator predictOrchestrator, IPredictState predictState, PredictLoopState predictPart)
        {
            _predictOrchestrator = predictOrchestrator;
            PredictPart = predictPart;
            PredictState = predictState;
            // The second lambda lets CreateWeakHandler detach the handler from IterationChanged.
            predictState.IterationChanged += this.CreateWeakHandler<PredictPartViewModel, LoopPartIterationChangedArgs>(
                PredictStateIterationChanged,
                h => predictState.IterationChanged -= h);

            _predictOrchestrator.PredictStatusChanged += this.CreateWeakHandler<PredictPartViewModel, PredictStatusEventArgs>(
                PredictStateChange,
                h => _predictOrchestrator.PredictStatusChanged -= h);
        }

        /// <summary>
        /// Only the combined label depends on the orchestrator's enabled flag, so it is the only
        /// property re-raised here.
        /// </summary>
        private void PredictStateChange(object sender, PredictStatusEventArgs e)
        {
           RaisePropertyChanged(nameof(IterationsState)); 
        }

        public PredictLoopState PredictPart
        {
            get { return _loopPart; }
            private set
            {
                _loopPart = value;
                RaisePropertyChanged(nameof(PredictPart));
            }
        }

        public IPredictState PredictState { get; }

        public int TotalIterations => PredictPart.TotalIterationsOneBased;
        /// <summary>
        /// Falls back to the integer count when the part has no preformatted string. For example, a
        /// null string with a count of 3 yields "3".
        /// </summary>
        public string TotalIterationsString => PredictPart.TotalIterationsOneBasedString ?? PredictPart.TotalIterationsOneBased.ToString();

        public string IterationsState
        {
            get
            {
                // With total "5", predict enabled and current iteration 2, the label reads "2 \
                // 5". With total "0", or with predict disabled, only the total is shown. The test
                // compares strings, so any preformatted total other than "0" gets the prefix.
                return (TotalIterationsString == "0" || !_predictOrchestrator.IsPredictEnabled)
                    ? TotalIterationsString
                    : $"{CurrentIteration} \\ {TotalIterationsString}";
            }
        }

        public int CurrentIteration => PredictPart.CurrentIterationOneBased;

        public bool IsEnabled => PredictPart.IsEnabled;
        /// <summary>
        /// Fixed answers to the interline interfaces: always visible, widened by items below, and
        /// expandable both on schedule and by the user.
        /// </summary>
        public bool IsVisible => true;

        public bool ShouldExpandWidthBasedOnItemsBelowIt => true;
        public ExpantionMode ExpantionMode => ExpantionMode.ScheduledAndUser;
        
        /// <summary>
        /// Claims no child view models.
        /// </summary>
        public bool IsParentOf(IInterlineViewModel childViewModel)
        {
            return false;
        } 

        private void PredictStateIterationChanged(object sender, LoopPartIterationChangedArgs e)
        {
            // Events for other parts are ignored. Matching is by PartId, not by reference, so a
            // new state object for this part replaces the old one. All dependent properties are
            // then re-raised.
            if (PredictPart.PartId == e.Part.PartId)
            {
                PredictPart = e.Part;
                RaisePropertyChanged(nameof(TotalIterations));
                RaisePropertyChanged(nameof(TotalIterationsString));
                RaisePropertyChanged(nameof(CurrentIteration));
                RaisePropertyChanged(nameof(IterationsState));
            }
        }
    }
}
