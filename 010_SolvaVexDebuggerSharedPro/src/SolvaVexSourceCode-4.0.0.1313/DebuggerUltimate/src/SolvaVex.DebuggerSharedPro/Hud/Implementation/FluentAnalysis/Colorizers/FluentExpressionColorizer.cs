/*
 * Drives the editor colorizing of selected fluent parts. It hands the base class a
 * FluentExpressionColorizerVisualization, and on each HUD update it passes the targets of the
 * parts currently selected in the shared IFluentPartState, but only while that state is Active.
 * Annotate, a theme change and the results viewer hiding all clear every decoration and then call
 * Initiate again. The results viewer dispatcher is fetched on the first Annotate call, and its
 * OnHide event is wired back to Annotate at that point.
 */
using System.Collections.Immutable;
using System.ComponentModel.Composition;
using System.Linq;
using SolvaVex.DebuggerSharedPro.Commands.FluentAnalysis;
using SolvaVex.DebuggerSharedPro.Hud.Implementation.FluentAnalysis.Model;
using SolvaVex.Infrastructure.Common.Events;
using DebuggerShared;
using DebuggerShared.Hud;
using DebuggerShared.Services;
using DebuggerShared.Services.ErrorNotification;
using DebuggerShared.Themes;
using DebuggerShared.Visualizer;
using SafeDebuggerShared.Visualizer.Controller;
using DebuggerShared.Visualizer.Suspendables;
using System;
using DebuggerShared.Hud.Implementation.Precognition.PredictEndOfMethod;
using SolvaVex.Infrastructure.Roslyn;

namespace SolvaVex.DebuggerSharedPro.Hud.Implementation.FluentAnalysis.Colorizers
{
    [Export, Export(typeof(IFluentColorizer))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal class FluentExpressionColorizerController : HudVisualizationControllerBase, IFluentColorizer
    {
        /// <summary>
        /// Shared with the visualization; it supplies both the Active flag and the selected parts
        /// that become targets.
        /// </summary>
        private readonly IFluentPartState _fluentPartState;
        /// <summary>
        /// Stays null until the first Annotate, so OnHide is not subscribed before then.
        /// </summary>
        private IFluentPartResultsViewerDispatcher _fluentPartResultsViewerDispatcher;

        [ImportingConstructor]
        public FluentExpressionColorizerController(
            OpenTextViewCollection textViewCollection,
            DebugController debugController,
            DelayedDispatcherActionRunner delayedActionRunner,
            FluentExpressionColorizerVisualization selectedexpressionColorVisualization,
            IFluentPartState fluentPartState,
            IThemingManager themingManager,
            VisualizationCoordinatorFactory visualizationCoordinatorFactory,
            PredictOrchestrator predictOrchestrator)
            : base(
                  textViewCollection,
                  debugController,
                  delayedActionRunner,
                  selectedexpressionColorVisualization,
                  visualizationCoordinatorFactory.GetVisualizationCoordinator(),
                  predictOrchestrator)
        {
            // Failures are logged without UI and not thrown out of MEF composition; if the theme
            // subscription fails, theme changes stop refreshing the colors.
            try
            {
                _fluentPartState = fluentPartState;
                themingManager.ThemeChanged += OnThemeChanged;
            }
            catch (Exception e)
            {
                ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI("Error in MEF ctor", e, WarnOrErrorLevel.Error);
            }
        }

        public void Annotate()
        {
            // The null guard runs the lookup and the subscription once, so repeated Annotate calls
            // never attach duplicate OnHide handlers.
            if (_fluentPartResultsViewerDispatcher == null)
            {
                _fluentPartResultsViewerDispatcher = VisualStudioServices.ComponentModel.GetService<IFluentPartResultsViewerDispatcher>();
                // The handler is wrapped by CreateWeakHandler, which is given a callback that
                // detaches it from OnHide.
                var weakEventHandler = this.CreateWeakHandler(FluentPartResultsViewerDispatcher_OnHide, h => _fluentPartResultsViewerDispatcher.OnHide -= h);
                _fluentPartResultsViewerDispatcher.OnHide += weakEventHandler;
            }

            // Old decorations are removed before Initiate so that parts no longer selected do not
            // keep their styling.
            ClearAll();
            Initiate();
        }

        private void FluentPartResultsViewerDispatcher_OnHide(object sender, EventArgs e)
        {
            // The visualization adds the selected-part background only while the viewer IsVisible,
            // so annotating again after a hide removes that background.
            Annotate();            
        }

        public void ClearAnnotation()
        {
            ClearAll();

        }

        protected override void InitiateHudUpdate()
        {
            // While fluent analysis is inactive, the current targets are left unchanged rather
            // than emptied.
            if (!_fluentPartState.Active)
                return;

            UpdateCurrentTargets(GetUpdatedTargets());
        }

        private System.Collections.Immutable.ImmutableHashSet<VisualizationTarget> GetUpdatedTargets()
        {
            // Each selected part contributes its name-and-parameters target, and the hash set
            // merges any duplicates.
            return _fluentPartState.SelectedInvocationParts.Select(vm => vm.InvocationNameAndParametersVisualizationTarget).ToImmutableHashSet();
        }

        private void OnThemeChanged(object sender, ThemeChangedEventArgs e)
        {
            ClearAll();
            Initiate();
        }
    }
}
