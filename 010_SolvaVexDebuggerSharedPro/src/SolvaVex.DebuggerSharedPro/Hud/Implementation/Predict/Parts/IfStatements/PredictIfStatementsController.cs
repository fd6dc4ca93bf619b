/*
 * Finds branch points inside code that prediction is tracking and turns each one into an
 * inter-line HUD target placed just right of its header. When the orchestrator reports a finished
 * expression evaluation, the controller refreshes the prediction. It then searches every
 * visualizable predicted part for if statements, plain else clauses, switch sections and catch
 * clauses. It keeps those whose innermost enclosing loop has a predicted part and replaces the
 * current targets with that set.
 */
namespace SolvaVex.DebuggerSharedPro.Hud.Implementation.Predict.Parts.IfStatements
{
    using System;
    using System.Collections.Generic;
    using System.Collections.Immutable;
    using System.ComponentModel.Composition;
    using System.Linq;
    using Commands.FluentAnalysis;
    using DebuggerShared;
    using global::DebuggerShared.Hud;
    using global::DebuggerShared.Hud.Implementation.Precognition.PredictEndOfMethod;
    using global::DebuggerShared.Hud.InterLine;
    using global::DebuggerShared.Services.ErrorNotification;
    using global::DebuggerShared.Visualizer;
    using global::DebuggerShared.Visualizer.Suspendables;
    using Microsoft.CodeAnalysis;
    using Microsoft.CodeAnalysis.CSharp.Syntax;
    using Microsoft.CodeAnalysis.Text;
    using SolvaVex.Infrastructure.ExtensionMethods;
    using SafeDebuggerShared.Visualizer.Controller;

    using static SolvaVex.DebuggerSharedPro.Hud.Implementation.Predict.Parts.IfStatements.PredictIfStatementsController;

    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    // ReSharper disable once UnusedType.Global
    // ReSharper disable ArrangeThisQualifier
    internal class PredictIfStatementsController : InterLineHudVisualizationController
    {
        private readonly IPredictState _predictState;

        [ImportingConstructor]
        public PredictIfStatementsController(OpenTextViewCollection textViewCollection, DebugController debugController,
            DelayedDispatcherActionRunner delayedActionRunner,
            [Import] PredictIfStatementsVisualization predictPartVisualization,
            PredictOrchestrator predictOrchestrator,
            IPredictState predictState,
            Lazy<IFluentPartResultsViewerDispatcher> lazyFluentPartResultsViewerDispatcher, IVisualizationCoordinator visualizationCoordinator) :
            // ReSharper disable once RedundantBaseQualifier
            base(textViewCollection, debugController, delayedActionRunner, predictPartVisualization, visualizationCoordinator, predictOrchestrator)
        {
            try
            {
                // Each completed evaluation triggers a full recomputation of the targets.
                _predictOrchestrator.ExpressionEvaluationDone +=
                    (sender, args) => InitiateHudUpdate();
                _predictState = predictState;
            }
            catch (Exception ex)
            {
                // The exception is logged without a UI notification and swallowed, so the
                // constructor still completes; if the subscription throws, _predictState is left
                // unassigned.
                ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI("Error in MEF ctor", ex);
            }
        }

        protected override void InitiateHudUpdate()
        {
            var updatedTargets = GetUpdatedTargets();
            if (updatedTargets != null)
            {
                UpdateCurrentTargets(updatedTargets);
            }
        }

        private System.Collections.Immutable.ImmutableHashSet<VisualizationTarget> GetUpdatedTargets()
        {
            // Refreshes the prediction first, so InnerStatesFlatten reflects the latest evaluation
            // when it is read.
            _predictOrchestrator.UpdatePrediction();
            // This is a lazy query, so it runs again for each of the four searches below until
            // ToList materializes the combined result.
            var nodes = _predictState.InnerStatesFlatten
                .Select(p => p.PartVisualizationTarget)
                .Where(p => VisualizationCoordinator.CanVisualize(this, p.SyntaxNodeOrToken.AsNode()))
                .Select(visTgt => visTgt.SyntaxNodeOrToken.AsNode());

            var ifTargets = nodes.SelectMany(part => part.DescendantNodes().OfType<IfStatementSyntax>())
                .Select(ifStatement => new VisualizationTarget(ifStatement, GetSpanOnTheRight(ifStatement)));

            // An else whose statement is an if (else if) is skipped, because that nested if is
            // already found as an IfStatementSyntax and would otherwise be marked twice.
            var elseTargets = nodes.SelectMany(part => part.DescendantNodes().OfType<ElseClauseSyntax>()
                    .Where(elseClause => !(elseClause.Statement is IfStatementSyntax))
                )
                .Select(elseClause => new VisualizationTarget(elseClause, GetSpanOnTheRight(elseClause)));

            var switchTargets = nodes.SelectMany(part => part.DescendantNodes().OfType<SwitchSectionSyntax>())
                .Select(sw => new VisualizationTarget(sw, GetSpanOnTheRight(sw)));

            var catchTargets = nodes.SelectMany(part => part.DescendantNodes().OfType<CatchClauseSyntax>())
                .Select(@catch => new VisualizationTarget(@catch, GetSpanOnTheRight(@catch)));

            var special = ifTargets.Concat(elseTargets).Concat(switchTargets).Concat(catchTargets).ToList();

            // Keeps a target only when its innermost enclosing loop maps to a predicted part.
            return special.Where(visualization => _predictState.GetPart(GetEnclosingLoopStatement(visualization.SyntaxNodeOrToken.AsNode())) != null)
                .ToImmutableHashSet();
        }

        private TextSpan GetSpanOnTheRight(SwitchSectionSyntax sw)
        {
            // Zero-length span at the end of the first label, for example right after "case 1:";
            // any later labels of the section are ignored.
            return new TextSpan(sw.Labels.First().Span.End, 0);
        }


        private TextSpan GetSpanOnTheRight(IfStatementSyntax ifStatement)
        {
            // Zero-length span just past the closing parenthesis: for "if (x > 0)" starting at 10,
            // the parenthesis sits at 19, so the span is at 20.
            return new TextSpan(ifStatement.CloseParenToken.SpanStart + 1, 0);
        }

        private TextSpan GetSpanOnTheRight(ElseClauseSyntax elseClause)
        {
            // Zero-length span right after the else keyword.
            return new TextSpan(elseClause.ElseKeyword.Span.End, 0);
        }

        private TextSpan GetSpanOnTheRight(CatchClauseSyntax catchClause)
        {
            // The anchor goes after the filter's closing parenthesis if there is a filter,
            // otherwise after the declaration's, otherwise after the catch keyword; for "catch
            // (IOException e) when (f)" it lands after "(f)".
            return new TextSpan((catchClause.Filter != null) ? catchClause.Filter.CloseParenToken.SpanStart + 1 :
                (catchClause.Declaration != null) ? catchClause.Declaration.CloseParenToken.SpanStart + 1 : catchClause.CatchKeyword.Span.End, 0);
        }
        protected override IEnumerable<SyntaxNodeOrToken> GetNodesImpl(DebuggerBreakParseData parseData)
        {
            // Supplies no nodes from break parse data; this controller's targets come only from
            // GetUpdatedTargets.
            return Enumerable.Empty<SyntaxNodeOrToken>();
        }

        internal static StatementSyntax GetEnclosingLoopStatement(SyntaxNode node)
        {
            // Nearest for, foreach and while statement at or above the node; other loop kinds such
            // as do are not considered.
            var containers = new List<StatementSyntax>
            {
                node.FirstAncestorOrSelf<ForStatementSyntax>(),
                node.FirstAncestorOrSelf<ForEachStatementSyntax>(),
                node.FirstAncestorOrSelf<WhileStatementSyntax>()
            }.WhereNotNull();
            // Nested loops start later than the loops containing them, so the candidate that
            // starts last is the innermost; the result is null when no loop encloses the node.
            return containers.OrderBy(l => l.SpanStart).LastOrDefault();
        }
    }
}
