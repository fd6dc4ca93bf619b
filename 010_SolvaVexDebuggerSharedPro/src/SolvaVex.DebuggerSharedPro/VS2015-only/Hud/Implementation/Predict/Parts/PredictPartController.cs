/*
 * Drives the inter-line HUD for predicted loop parts. Each time the orchestrator raises
 * ExpressionEvaluationDone, it refreshes the prediction and rebuilds the target set from the loop
 * states in the prediction state. It then passes that set to the base class's
 * UpdateCurrentTargets. Targets come only from the prediction state, because node discovery from
 * parse data returns nothing.
 */
using DebuggerShared.Hud;
using DebuggerShared.Hud.Implementation.Precognition.PredictEndOfMethod;
using DebuggerShared.Hud.InterLine;
using DebuggerShared.Services.ErrorNotification;
using DebuggerShared.Visualizer.Suspendables;
using Microsoft.CodeAnalysis;
using SolvaVex.DebuggerSharedPro.Commands.FluentAnalysis;
using SafeDebuggerShared.Visualizer.Controller;
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.ComponentModel.Composition;
using System.Linq;

namespace SolvaVex.DebuggerSharedPro.Hud.Implementation.Predict.Parts
{
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    class PredictPartController : InterLineHudVisualizationController
    {
        private readonly PredictOrchestrator _predictOrchestrator;
        private readonly IPredictState _predictState;

        [ImportingConstructor]
        public PredictPartController(OpenTextViewCollection textViewCollection, 
                                     DebugController debugController, 
                                     DelayedDispatcherActionRunner delayedActionRunner,
                                     PredictPartVisualization predictPartVisualization,
                                     PredictOrchestrator predictOrchestrator,
                                     IPredictState predictState,
                                     Lazy<IFluentPartResultsViewerDispatcher> lazyFluentPartResultsViewerDispatcher,
                                     IVisualizationCoordinator visualizationCoordinator) 
            : base(textViewCollection, debugController, delayedActionRunner, predictPartVisualization, visualizationCoordinator, predictOrchestrator)
        {
            try{
            _predictOrchestrator = predictOrchestrator;
            _predictState = predictState;
            
            // Every finished evaluation triggers a full recompute of the targets. Nothing here
            // removes this subscription.
            _predictOrchestrator.ExpressionEvaluationDone += (sender, args) =>
            {
                InitiateHudUpdate();
            };
                } catch (Exception e) { ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI("Error in MEF ctor", e); }
        }

        protected override void InitiateHudUpdate()
        {
            ImmutableHashSet<VisualizationTarget> updatedTargets = GetUpdatedTargets();
            // An empty set is not null, so it is still passed on to the base.
            if (updatedTargets != null)
                UpdateCurrentTargets(updatedTargets);
        }

        private ImmutableHashSet<VisualizationTarget> GetUpdatedTargets()
        {
            // Both flags are false on every call. UpdatePrediction runs before InnerStatesFlatten
            // is read, so the targets are taken from the refreshed state.
            bool shouldPredictLoopsButNotAnyway = false;
            bool predictAlsoIfNotLoop = false;
            _predictOrchestrator.UpdatePrediction(shouldPredictLoopsButNotAnyway, predictAlsoIfNotLoop);

            // Only PredictLoopState entries contribute. Each one supplies its
            // PartVisualizationTarget, and the coordinator can reject that target by its syntax
            // node. AsNode yields null for a token target, and that null is passed to CanVisualize
            // as it is. Duplicate targets collapse in the hash set.
            var updatedTargetsHash = ImmutableHashSet.ToImmutableHashSet(
                _predictState.InnerStatesFlatten.OfType<PredictLoopState>()
                .Select(p => p.PartVisualizationTarget).Where(p => VisualizationCoordinator.CanVisualize(this, p.SyntaxNodeOrToken.AsNode())));
            
            return updatedTargetsHash;
        }


        /// <summary>
        /// Returns no nodes, so the break parse data never adds targets for this controller.
        /// </summary>
        protected override IEnumerable<SyntaxNodeOrToken> GetNodesImpl(global::DebuggerShared.Visualizer.DebuggerBreakParseData parseData)
        {
            return Enumerable.Empty<SyntaxNodeOrToken>();
        }
    }
}
