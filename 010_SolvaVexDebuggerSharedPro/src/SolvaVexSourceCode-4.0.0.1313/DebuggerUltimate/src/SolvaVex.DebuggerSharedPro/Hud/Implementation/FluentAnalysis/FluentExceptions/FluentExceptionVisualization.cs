/*
 * Shows a floating exception visualization at the debugger's current position when any fluent
 * part's selected index throws. Annotate clears the display and then targets the syntax node at
 * the debugger position for the first such part. A normal HUD update only clears, so the display
 * appears only through Annotate. Start adds the default starred members "Key" and "Count" for the
 * grouping wrapper type when it has none.
 */
using System.Collections.Immutable;
using System.ComponentModel.Composition;
using System.Linq;
using DebuggerShared;
using DebuggerShared.Hud;
using DebuggerShared.Services.ErrorNotification;
using DebuggerShared.Visualizer.Suspendables;
using SafeDebuggerShared.Visualizer.Controller;
using SolvaVex.DebuggerSharedPro.Hud.Implementation.FluentAnalysis.Model;
using SolvaVex.Infrastructure.Common.Services;
using SolvaVex.Infrastructure.Roslyn;

namespace SolvaVex.DebuggerSharedPro.Hud.Implementation.FluentAnalysis.FluentExceptions
{
    [Export(typeof(IFluentExceptionAnnotator))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal class FluentExceptionHudController : HudVisualizationControllerBase, IFluentExceptionAnnotator, IStartable
    {
        private readonly IFluentPartState _fluentPartState;

        [ImportingConstructor]
        public FluentExceptionHudController(
           OpenTextViewCollection openTextViewCollection,
           DebugController debugController,
           IFluentPartState fluentPartState,
           DelayedDispatcherActionRunner delayedActionRunner,
           FluentExceptionFloatingVisualization visualization,
           VisualizationCoordinatorFactory visualizationCoordinatorFactory,
           global::DebuggerShared.Hud.Implementation.Precognition.PredictEndOfMethod.PredictOrchestrator predictOrchestrator)
            : base(
                  openTextViewCollection,
                  debugController,
                  delayedActionRunner,
                  visualization,
                  visualizationCoordinatorFactory.GetVisualizationCoordinator(),
                  predictOrchestrator)
        {
            try
            {
                _fluentPartState = fluentPartState;
            }
            catch (System.Exception e)
            {
                ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI("Error in MEF ctor", e, WarnOrErrorLevel.Error);
            }
        }

        /// <summary>
        /// The controller is enabled whatever the settings are.
        /// </summary>
        protected override bool ShouldBeEnabled(ElviRioSettings s)
        {
            return true;
        }

        public void Annotate()
        {
            ClearAll();

            // Only the first throwing part is used; if there is none, the display stays cleared.
            var partWithException = _fluentPartState.Parts.FirstOrDefault(p => p.SelectedIndexThrowException);

            if (partWithException == null)
                return;

            VisualizationTarget vt = CreateNewVisualizationTarget(partWithException);
            UpdateCurrentTargets(ImmutableHashSet.Create(vt));
        }

        /// <summary>
        /// Any HUD update removes the exception display until Annotate runs again.
        /// </summary>
        protected override void InitiateHudUpdate()
        {
            ClearAll();
        }

        public void ClearAnnotation()
        {
            ClearAll();
        }

        private VisualizationTarget CreateNewVisualizationTarget(FluentPart partWithException)
        {
            var brd = _debugController.GetUpdatedParseData();
            // The target comes from freshly parsed data: the node covering DebuggerPosition, with
            // trivia excluded and the outermost node taken on a tie.
            return new VisualizationTarget(brd.SyntaxTree.GetRoot().FindNode(brd.DebuggerPosition, false, false));
        }

        public bool CanWaitForIdle => true;

        public void Start()
        {
            // Starred items are stored per type Name, taken here from the grouping type.
            var starType = typeof(P_F_A.EnumerableWrapperExtensions.LookupWrapper<,>.Grouping);
            var typeName = starType.Name;
            var starredItems = BugAidSettings.Default.GetStarredItemsUniqueIDs(typeName);
            // Defaults are added only to an empty list, so any existing starred choices are kept.
            if (!starredItems.Any())
            {
                // add defaults
                starredItems.Add("Key");
                starredItems.Add("Count");
            }
        }
    }
}
