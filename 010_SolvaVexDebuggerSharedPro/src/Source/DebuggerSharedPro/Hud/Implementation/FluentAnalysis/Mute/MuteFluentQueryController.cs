/*
 * Controls when the mute adornment appears. When the shared fluent part state becomes active, the
 * adornment targets the original LINQ query of the first part. When the state becomes inactive,
 * and on every HUD update, the adornment is cleared. A theme change clears it and then calls
 * Initiate. Targets go to MuteFluentQueryVisualization through the base controller's
 * UpdateCurrentTargets.
 */
using System;
using System.Collections.Immutable;
using System.ComponentModel.Composition;
using System.Linq;
using DebuggerShared.Commands;
using DebuggerShared.Hud;
using DebuggerShared.Hud.Implementation.Precognition.BooleanPrecognition;
using DebuggerShared.Hud.Implementation.Precognition.PredictEndOfMethod;
using DebuggerShared.Services;
using DebuggerShared.Services.ErrorNotification;
using DebuggerShared.Themes;
using DebuggerShared.Visualizer.Suspendables;
using SolvaVex.DebuggerSharedPro.Hud.Implementation.FluentAnalysis.Model;
using SolvaVex.DebuggerSharedPro.Hud.Implementation.FluentAnalysis.Services;
using SolvaVex.Infrastructure.ExtensionMethods;
using SafeDebuggerShared.Visualizer.Controller;

namespace SolvaVex.DebuggerSharedPro.Hud.Implementation.FluentAnalysis.Mute
{
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal class MuteFluentQueryController : HudVisualizationControllerBase
    {
        private readonly IFluentExpressionOrchestrator _fluentOrchestrator;
        /// <summary>
        /// The shared part state whose Active flag and Parts decide what this controller shows.
        /// </summary>
        private readonly IFluentPartState _flunFluentPartState;


        [ImportingConstructor]
        public MuteFluentQueryController(OpenTextViewCollection textViewCollection, DebugController debugController,
            DelayedDispatcherActionRunner delayedActionRunner,
            MuteFluentQueryVisualization expressionPartVisualization,
            ValuePrecognitionAnalyzer valuePrecognitionAnalyzer,
            IFluentExpressionOrchestrator fluentOrchestrator, 
            IFluentPartState flunFluentPartState,VisualizationCoordinatorFactory visualizationCoordinatorFactory,
            IThemingManager themingManager, PredictOrchestrator predictOrchestrator) : base(textViewCollection, debugController, delayedActionRunner,
            expressionPartVisualization, visualizationCoordinatorFactory.GetVisualizationCoordinator(), predictOrchestrator)
        {
            try
            {
                _fluentOrchestrator = fluentOrchestrator;
                _flunFluentPartState = flunFluentPartState;
                themingManager.ThemeChanged += OnThemeChanged;
                // Subscribed once, in the constructor of this shared MEF part.
                _flunFluentPartState.ActiveStateChanged += OnFlunFluentPartState_ActiveStateChanged;
            }
            catch (Exception e)
            {
                ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI("Error in MEF ctor", e);
            }
        }

        protected override void InitiateHudUpdate()
        {
            // A HUD update only clears. The adornment returns on the next ActiveStateChanged with
            // Active true.
            ClearAll();
        }

        private void OnFlunFluentPartState_ActiveStateChanged(object sender, EventArgs e)
        {
            if (_flunFluentPartState.Active)
            {
                
                // Only the first part's OriginalLinqQuery is used. Select is lazy, so
                // FirstOrDefault builds just one target. With no parts, target is null.
                var target = _flunFluentPartState.Parts.Select(p => new VisualizationTarget(p.OriginalLinqQuery)).FirstOrDefault();

                // A null target becomes an empty set, so an active state with no parts pushes no
                // targets.
                var immutableHashSet = (target?.Enumerate() ?? Enumerable.Empty<VisualizationTarget>()).ToImmutableHashSet();
                UpdateCurrentTargets(immutableHashSet);
            }
            else
            {
                // Deactivation removes the adornment immediately.
                ClearAll();
            }
        }

        private void OnThemeChanged(object sender, ThemeChangedEventArgs e)
        {
            ClearAll();
            Initiate();
        }
    }
}
