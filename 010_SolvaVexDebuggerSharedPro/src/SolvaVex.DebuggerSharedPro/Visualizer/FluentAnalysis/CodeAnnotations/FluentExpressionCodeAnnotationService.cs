using System;
using System.Collections.Immutable;
using System.ComponentModel.Composition;
using System.Linq;
using DebuggerShared.Hud;
using DebuggerShared.Hud.Implementation.Precognition.PredictEndOfMethod;
using DebuggerShared.Services;
using DebuggerShared.Services.ErrorNotification;
using DebuggerShared.Visualizer.Suspendables;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using SafeDebuggerShared.Visualizer.Controller;
using SolvaVex.DebuggerSharedPro.Hud.Implementation.FluentAnalysis.Model;
using SolvaVex.DebuggerSharedPro.Visualizer.FluentAnalysis.GraphAnalyzer;
using SolvaVex.DebuggerSharedPro.Visualizer.FluentAnalysis.QueryRewriters;

namespace SolvaVex.DebuggerSharedPro.Visualizer.FluentAnalysis.CodeAnnotations
{
    /// <summary>
    /// Marks in the code (bold, underlined) the lambda that the item selected in a LINQ operator went through: the
    /// operator's lambda as written, or, for a query expression, the clause's expression that the lambda runs.
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal class FluentExpressionCodeAnnotationService : HudVisualizationControllerBase
    {
        private readonly IFluentPartState _fluentPartState;

        [ImportingConstructor]
        public FluentExpressionCodeAnnotationService(OpenTextViewCollection textViewCollection, DebugController debugController,
            DelayedDispatcherActionRunner delayedActionRunner, FluentCodeAnnotationVisualization visualization,
            IFluentPartState fluentPartState, VisualizationCoordinatorFactory visualizationCoordinatorFactory,
            PredictOrchestrator predictOrchestrator)
            : base(textViewCollection, debugController, delayedActionRunner, visualization,
                visualizationCoordinatorFactory.GetVisualizationCoordinator(), predictOrchestrator)
        {
            try
            {
                _fluentPartState = fluentPartState;
            }
            catch (Exception e)
            {
                ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI("Error in MEF ctor", e);
            }
        }

        /// <summary>Marks the lambda that <paramref name="selectedNode"/> (an item of one operator) went through.</summary>
        public void Annotate(NodeIdentifier selectedNode)
        {
            UpdateCurrentTargets(GetTargets(selectedNode));
        }

        protected override void InitiateHudUpdate()
        {
            NodeIdentifier selectedNode = _fluentPartState.SelectedPart?.SelectedNodeIdentifier;
            if (selectedNode != null)
            {
                Annotate(selectedNode);
            }
        }

        private ImmutableHashSet<VisualizationTarget> GetTargets(NodeIdentifier selectedNode)
        {
            var part = _fluentPartState.SelectedInvocationParts.FirstOrDefault(p => p.OperationIndex == selectedNode.OperatorIndex);
            var invocation = part?.PartVisualizationTargetWithEndTextSpan?.SyntaxNodeOrToken.AsNode() as InvocationExpressionSyntax;
            var lambdas = invocation?.ArgumentList.Arguments.Select(a => a.Expression).OfType<LambdaExpressionSyntax>().ToList();
            if (lambdas == null || lambdas.Count == 0)
            {
                return ImmutableHashSet<VisualizationTarget>.Empty;
            }

            // An item's lambda index is the lambda that saw it; past the last one, the item is what the operator produced.
            var lambda = lambdas[Math.Min(Math.Max(selectedNode.LambdaIndex, 0), lambdas.Count - 1)];
            SyntaxNode written = FindWrittenNode(lambda);
            return written == null
                ? ImmutableHashSet<VisualizationTarget>.Empty
                : ImmutableHashSet.Create(new VisualizationTarget(written));
        }

        /// <summary>The node in the code that the lambda stands for: both carry the same lambda annotation.</summary>
        private SyntaxNode FindWrittenNode(LambdaExpressionSyntax lambda)
        {
            var lambdaMap = _fluentPartState.FluentLambdaToOriginalNodeMap;
            var annotation = lambda.GetAnnotations(MappingToOriginalNodes.LambdaAnnontationKind).FirstOrDefault();
            if (lambdaMap == null || annotation == null)
            {
                return null;
            }
            return lambdaMap
                .Where(pair => pair.Key.GetAnnotations(MappingToOriginalNodes.LambdaAnnontationKind).Any(a => a.Data == annotation.Data))
                .Select(pair => pair.Value?.Node)
                .FirstOrDefault(node => node != null);
        }
    }
}
