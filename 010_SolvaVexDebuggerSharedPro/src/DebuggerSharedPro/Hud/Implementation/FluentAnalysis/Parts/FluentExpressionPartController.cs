/*
 * Shows inline HUD annotations for the parts of fluent (LINQ) expressions while the debugger is at
 * a break. On each HUD update it checks the feature toggle and skips design mode. It then hides
 * any open results viewer and fetches fresh parse data. The orchestrator refreshes the shared part
 * state from that data, and the controller keeps only the parts the visualization coordinator
 * accepts. A theme change re-runs Initiate. A change to any of the listed annotation appearance
 * settings clears all visuals first and then re-runs Initiate.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Linq;
using System.Reactive.Linq;
using DebuggerShared;
using JetBrains.Annotations;
using DebuggerShared.Hud;
using DebuggerShared.Hud.Implementation.Precognition.BooleanPrecognition;
using DebuggerShared.Hud.Implementation.Precognition.PredictEndOfMethod;
using DebuggerShared.Hud.InterLine;
using SolvaVex.DebuggerSharedPro.Commands.FluentAnalysis;
using SolvaVex.DebuggerSharedPro.Hud.Implementation.FluentAnalysis.Model;
using SolvaVex.DebuggerSharedPro.Hud.Implementation.FluentAnalysis.Services;
using DebuggerShared.Services;
using DebuggerShared.Services.ErrorNotification;
using DebuggerShared.Themes;
using DebuggerShared.Visualizer;
using DebuggerShared.Visualizer.Suspendables;
using EnvDTE;
using Microsoft.CodeAnalysis;
using SafeDebuggerShared.Visualizer.Controller;

namespace SolvaVex.DebuggerSharedPro.Hud.Implementation.FluentAnalysis.Parts
{
    /// <summary>
    /// The shared creation policy makes MEF hand every importer the same instance, so the event
    /// subscriptions in the constructor are made once per container.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export, UsedImplicitly]
    internal class FluentExpressionPartController : InterLineHudVisualizationController
    {
        private readonly IFluentExpressionOrchestrator _fluentOrchestrator;
        private readonly IFluentPartState _fluentPartState;
        /// <summary>
        /// This is resolved only when GetUpdatedTargets first reads Value, and the result may be
        /// null, which that method allows for with ?.
        /// </summary>
        private readonly Lazy<IFluentPartResultsViewerDispatcher> _lazyFluentPartResultsViewerDispatcher;
        private readonly IThemingManager _themingManager;
        /// <summary>
        /// The toggle is created here rather than imported, and it gates both ShouldBeEnabled and
        /// InitiateHudUpdate.
        /// </summary>
        private readonly LINQFeatureToggle _linqFeatureToggle = new LINQFeatureToggle();

        [ImportingConstructor]
        public FluentExpressionPartController(
            OpenTextViewCollection textViewCollection,
            DebugController debugController,
            DelayedDispatcherActionRunner delayedActionRunner,
            FluentExpressionPartVisualization expressionPartVisualization,
            ValuePrecognitionAnalyzer valuePrecognitionAnalyzer,
            IFluentExpressionOrchestrator fluentOrchestrator,
            IFluentPartState fluentPartState,
            Lazy<IFluentPartResultsViewerDispatcher> lazyFluentPartResultsViewerDispatcher,
            VisualizationCoordinatorFactory visualizationCoordinatorFactory,
            IThemingManager themingManager,
            PredictOrchestrator predictOrchestrator)
            : base(textViewCollection,
                debugController,
                delayedActionRunner,
                expressionPartVisualization,
                visualizationCoordinatorFactory.GetVisualizationCoordinator(),
                predictOrchestrator)
        {
            // A failure while wiring up is only logged, so MEF still gets an instance. Fields
            // assigned before the failing step keep their values, and any later subscriptions are
            // skipped.
            try
            {
                _fluentOrchestrator = fluentOrchestrator;
                _fluentPartState = fluentPartState;
                _lazyFluentPartResultsViewerDispatcher = lazyFluentPartResultsViewerDispatcher;
                themingManager.ThemeChanged += ThemingManager_ThemeChanged;
                // Only the listed appearance settings pass the filter. Throttle emits the last
                // event after 120 ms of quiet, so a burst of edits causes a single rebuild, and
                // the handler then runs on the dispatcher.
                Observable.FromEventPattern<PropertyChangedEventHandler, PropertyChangedEventArgs>(
                        h => ElviRioSettings.Default.PropertyChanged += h,
                        h => ElviRioSettings.Default.PropertyChanged -= h)
                    .Where(e =>
                        e.EventArgs.PropertyName == nameof(ElviRioSettings.UnreachableTextStyle) ||
                        e.EventArgs.PropertyName == nameof(ElviRioSettings.AnnotationFontSize) ||
                        e.EventArgs.PropertyName == nameof(ElviRioSettings.BooleanIndicatorStyle) ||
                        e.EventArgs.PropertyName == nameof(ElviRioSettings.AnnotationPrimaryColorLight) ||
                        e.EventArgs.PropertyName == nameof(ElviRioSettings.AnnotationPrimaryColorBlue) ||
                        e.EventArgs.PropertyName == nameof(ElviRioSettings.AnnotationPrimaryColorDark) ||
                        e.EventArgs.PropertyName == nameof(ElviRioSettings.AnnotationSecondaryColorLight) ||
                        e.EventArgs.PropertyName == nameof(ElviRioSettings.AnnotationSecondaryColorBlue) ||
                        e.EventArgs.PropertyName == nameof(ElviRioSettings.AnnotationSecondaryColorDark) ||
                        e.EventArgs.PropertyName == nameof(ElviRioSettings.AnnotationCornerIndex) ||
                        e.EventArgs.PropertyName == nameof(ElviRioSettings.MaxExpressionWidth) ||
                        e.EventArgs.PropertyName == nameof(ElviRioSettings.TrueColorBackgroundLight) ||
                        e.EventArgs.PropertyName == nameof(ElviRioSettings.TrueColorBackgroundBlue) ||
                        e.EventArgs.PropertyName == nameof(ElviRioSettings.TrueColorBackgroundDark) ||
                        e.EventArgs.PropertyName == nameof(ElviRioSettings.FalseColorBackgroundLight) ||
                        e.EventArgs.PropertyName == nameof(ElviRioSettings.FalseColorBackgroundBlue) ||
                        e.EventArgs.PropertyName == nameof(ElviRioSettings.FalseColorBackgroundDark))
                    .Throttle(TimeSpan.FromMilliseconds(120))
                    .ObserveOnDispatcher()
                    .Subscribe(pattern => ElviRioSettings_PropertyChanged(this, pattern.EventArgs));
            }
            catch (Exception e)
            {
                ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI("Error in MEF ctor", e);
            }
        }

        /// <summary>
        /// Unlike a settings change, a theme change re-initiates without clearing the existing
        /// visuals first.
        /// </summary>
        private void ThemingManager_ThemeChanged(object sender, ThemeChangedEventArgs e)
        {
            Initiate();
        }

        /// <summary>
        /// Existing visuals are cleared first so that they are rebuilt with the new appearance
        /// settings.
        /// </summary>
        private void ElviRioSettings_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            ClearAll();
            Initiate();
        }

        /// <summary>
        /// Update must run before Parts is read because it refreshes the shared part state. Each
        /// part contributes its target with the end text span, targets the coordinator refuses are
        /// dropped, and duplicates collapse in the hash set.
        /// </summary>
        private ImmutableHashSet<VisualizationTarget> GetUpdatedFluentParts(DebuggerBreakParseData parseData)
        {
            _fluentOrchestrator.Update(parseData);
            return _fluentPartState.Parts.Select(p => p.OriginalPartVisualizationTargetWithEndTextSpan)
                .Where(p => VisualizationCoordinator.CanVisualize(this, p.SyntaxNodeOrToken.AsNode()))
                .ToImmutableHashSet();
        }

        /// <summary>
        /// Returns no nodes, because this controller supplies its targets through the
        /// InitiateHudUpdate override instead.
        /// </summary>
        protected override IEnumerable<SyntaxNodeOrToken> GetNodesImpl(DebuggerBreakParseData parseData)
        {
            return Enumerable.Empty<SyntaxNodeOrToken>();
        }

        /// <summary>
        /// All three conditions must hold: the Visual Studio version is not older than 14, the
        /// toggle is on, and the base settings check passes.
        /// </summary>
        protected override bool ShouldBeEnabled(ElviRioSettings s)
        {
            return !VisualStudioServices.PreVS14 && _linqFeatureToggle.IsEnabled && base.ShouldBeEnabled(s);
        }
        /// <summary>
        /// Any exception is logged without showing UI, so a failed analysis leaves the current
        /// targets unchanged.
        /// </summary>
        protected override void InitiateHudUpdate()
        {
            try
            {
                if (!_linqFeatureToggle.IsEnabled)
                {
                    return;
                }

                ImmutableHashSet<VisualizationTarget> nodes = GetUpdatedTargets();
                UpdateCurrentTargets(nodes);
            }
            catch (Exception ex)
            {
                ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI("Could not show LINQ info", ex);
            }
        }

        private ImmutableHashSet<VisualizationTarget> GetUpdatedTargets()
        {
            // Outside a debug session, an empty set is passed on to UpdateCurrentTargets.
            if (_debugController.CurrentDebuggerMode == dbgDebugMode.dbgDesignMode)
            {
                return ImmutableHashSet<VisualizationTarget>.Empty;
            }

            // Any displayed result is hidden before the parts are recomputed, because it may no
            // longer match them.
            _lazyFluentPartResultsViewerDispatcher.Value?.HideResult();
            DebuggerBreakParseData parseData = _debugController.GetUpdatedParseData();
            // Missing parse data yields an empty target set instead of calling the orchestrator.
            return parseData == null ? ImmutableHashSet<VisualizationTarget>.Empty : GetUpdatedFluentParts(parseData);
        }

        /// <summary>
        /// This reflects the shared part state's flag, not anything held by this controller.
        /// </summary>
        public bool Active => _fluentPartState.Active;
    }
}
