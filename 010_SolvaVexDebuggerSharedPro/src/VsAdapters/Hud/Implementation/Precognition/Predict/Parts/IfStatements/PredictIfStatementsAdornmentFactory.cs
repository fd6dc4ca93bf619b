/*
 * Builds if-statement adornments for predicted loops: a fresh PredictIfStatementsView and a
 * matching view model. For a target node, it finds the nearest enclosing for, foreach and while
 * statements and picks the one starting latest. It looks up that loop's part in the prediction
 * state. The if condition, or else the node itself, is wrapped without a value into a
 * PredictIteratableExpressionViewModel bound to that part and the orchestrator.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using DebuggerShared.Extensions;
using DebuggerShared.Hud;
using DebuggerShared.Hud.Implementation.Identifier;
using DebuggerShared.Hud.InterLine;
using DebuggerShared.Hud.Implementation.Precognition;
using DebuggerShared.Hud.Implementation.Precognition.PredictEndOfMethod;
using DebuggerShared.Hud.Implementation.Simplify;
using DebuggerShared.Services;
using DebuggerShared.Services.ErrorNotification;
using DebuggerShared.Vsx;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using Microsoft.VisualStudio.Text.Editor;
using Microsoft.VisualStudio.Text.Tagging;
using Microsoft.VisualStudio.Utilities;
using SolvaVex.DebuggerShared;
using SolvaVex.DebuggerSharedPro.Hud.Implementation.Predict.Model;
using SolvaVex.DebuggerSharedPro.Hud.Implementation.Precognition.PredictEndOfMethod.Parts.Loops;
using SolvaVex.Infrastructure.DataValues;
using SolvaVex.Infrastructure.ExtensionMethods;
using SolvaVex.StatementVisualization;
using ExpressionWithValue = SolvaVex.StatementVisualization.ExpressionWithValue;


namespace SolvaVex.DebuggerSharedPro.Hud.Implementation.Predict.Parts.IfStatements
{

    [Export]
    class PredictIfStatementsAdornmentFactory : InterlineAnnotationAdornmentFactory
    {
        private readonly IPredictState _predictState;
        private PredictOrchestrator _predictOrchestrator;
        private CompleteExpressionViewModelRepository _repository;

        [ImportingConstructor]
        public PredictIfStatementsAdornmentFactory(IPredictState predictState, 
                                                   PredictOrchestrator predictOrchestrator,
                                                   CompleteExpressionViewModelRepository repository)
        {
            try
            {
                _predictState = predictState;
                _predictOrchestrator = predictOrchestrator;
                _repository = repository;

            }
            catch (Exception e) { ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI("Error in MEF ctor", e); }
        }


        /// <summary>
        /// Each call returns a new view instance.
        /// </summary>
        protected override System.Windows.FrameworkElement CreateView()
        {
            return new PredictIfStatementsView();
        }

        public override ObservableObject CreateViewModel(VisualizationTarget visualizationTarget)
        {

            var node = visualizationTarget.SyntaxNodeOrToken.AsNode();
            // Looks up the nearest ancestor-or-self of each of the three loop kinds. Kinds with no
            // enclosing loop yield null and are dropped by WhereNotNull. Other loop forms are not
            // looked up.
            var loops = new List<StatementSyntax> {
                                            node.FirstAncestorOrSelf<ForStatementSyntax>(),
                                            node.FirstAncestorOrSelf<ForEachStatementSyntax>(),
                                            node.FirstAncestorOrSelf<WhileStatementSyntax>(),
                                        }.WhereNotNull();
                
            // Ordering by SpanStart and taking the last picks the innermost of the candidates. For
            // example, an if inside a while starting at 40, nested in a for starting at 10,
            // resolves to the while. With no loop at all, null is passed to GetPart.
            var firstOuterLoop = (from l in loops orderby l.SpanStart select l).LastOrDefault();
            var part = _predictState.GetPart(firstOuterLoop);

            // When the chosen loop has no predict part, the call ends with an
            // ArgumentNullException instead of returning a view model.
            if (part == null)
                throw new ArgumentNullException(nameof(part));
            // For an if statement only its condition becomes the expression; any other node is
            // used whole. No value is attached at creation.
            var expression = node is IfStatementSyntax ifStatement ? new ExpressionWithValue(ifStatement.Condition, null) : new ExpressionWithValue(node, null);
            // The part must be a PredictLoopState, or the cast throws InvalidCastException. No
            // star-change observers are attached.
            return new PredictIteratableExpressionViewModel((PredictLoopState)part, _predictOrchestrator, Enumerable.Empty<IStarsChangedObserver>(), node, expression, true);
        }
    }
}
