/*
 * Underlines comparison candidates in the code being debugged. The display is rebuilt whenever the
 * ComparisonOrchestrator reports that its view model changed. On each update it clears the current
 * visualization and fetches fresh parse data. It picks every node or token whose text equals the
 * name of a candidate not yet used as a comparison operand, and hands those to
 * UpdateCurrentTargets. InitiateHudUpdate is empty, so this event is the only way targets change.
 */
using System.Collections.Immutable;
using System.ComponentModel.Composition;
using System.Linq;
using DebuggerShared.Hud;
using DebuggerShared.Hud.Implementation.Simplify.Colorizer;
using DebuggerShared.Services.ErrorNotification;
using SolvaVex.DebuggerSharedPro.Visualizer.ContextMenuProvider.Factory;
using SafeDebuggerShared.Visualizer.Controller;
using DebuggerShared.Visualizer;
using DebuggerShared.Visualizer.Suspendables;
using DebuggerShared.Hud.Implementation.Precognition.PredictEndOfMethod;
using SolvaVex.DebuggerSharedPro.Visualizer.WatchTree.UI;
using SolvaVex.Infrastructure.ExtensionMethods;


namespace SolvaVex.DebuggerSharedPro.Hud.Implementation
{
    internal class BoldComparisonCandidatesHudController : HudVisualizationControllerBase
    {
        private readonly ComparisonOrchestrator _comparisonOrchestrator;

        [ImportingConstructor]
        public BoldComparisonCandidatesHudController(OpenTextViewCollection textViewCollection, DebugController debugController, DelayedDispatcherActionRunner delayedActionRunner, BoldUnderLinedTextVisualization visualization, ComparisonOrchestrator comparisonOrchestrator, VisualizationCoordinatorFactory visualizationCoordinatorFactory, PredictOrchestrator predictOrchestrator)
            : base(textViewCollection, debugController, delayedActionRunner, visualization, visualizationCoordinatorFactory.GetVisualizationCoordinator(), predictOrchestrator)
        {
            // If subscribing fails, the error is logged without UI and not rethrown, so MEF still
            // gets an instance that never reacts to comparison updates.
            try
            {
                _comparisonOrchestrator = comparisonOrchestrator;
                _comparisonOrchestrator.ComparisonViewModelUpdated += OnComparisonViewModelUpdated;
            }
            catch (System.Exception ex)
            {
                ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI("Error in MEF ctor", ex);
            }
        }

        private void OnComparisonViewModelUpdated(object sender, System.EventArgs e)
        {
            // Old targets are cleared first, so when no parse data is available the display ends
            // up empty rather than stale.
            ClearAll();                      

            var debuggerBreakParseData = _debugController.GetUpdatedParseData();
            if (debuggerBreakParseData != null)
            {
                // Example: with candidates named a and b and one operand whose Expression is a,
                // only b counts. DescendantNodesAndTokens yields both the identifier-name node and
                // its token for b, each printing as b without trivia, so both become targets.
                var candidates = debuggerBreakParseData.DebuggedCodeContext.DescendantNodesAndTokens().Where(n =>
                    _comparisonOrchestrator.AllComparisonCandidates.Where(c =>
                            _comparisonOrchestrator.ComparisonOperands.None(op => op.Expression.Equals(c.Name)))
                        .Any(cand => cand.Name.Equals(n.ToString())));

                

                UpdateCurrentTargets(ImmutableHashSet.CreateRange(candidates.Select(CreateTarget)));
            }
        }

        private bool acc(Microsoft.CodeAnalysis.SyntaxNodeOrToken n) => _comparisonOrchestrator.AllComparisonCandidates.Where(c =>
                _comparisonOrchestrator.ComparisonOperands.None(op => op.Expression.Equals(c.Name)))
            .Any(cand => cand.Name.Equals(n.ToString()));

        protected override void InitiateHudUpdate()
        {
        }
    }
}
