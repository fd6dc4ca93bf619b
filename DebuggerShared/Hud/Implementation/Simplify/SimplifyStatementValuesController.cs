using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Threading;
using DebuggerShared.Services;
using DebuggerShared.Visualizer;
using DebuggerShared.Visualizer.ExpressionEvaluation;
using EnvDTE;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using SafeDebuggerShared.Visualizer.Controller;
using SolvaVex.StatementVisualization;
using SolvaVex.StatementVisualization.CSharp7;

namespace DebuggerShared.Hud.Implementation.Simplify
{
    /// <summary>
    /// The values of the parts of the statement the debugger is stopped at (statement visualization, 015/016): the
    /// locals and arguments of the current frame and the fields the statement reads as the debugger gives them, property
    /// reads (and the method calls the user allowed at this break) evaluated by the debugger, and the rest computed by the visitor.
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class SimplifyStatementValuesController
    {
        private readonly DebugController _debugController;
        private readonly BreakStateAllowedSideEffectsMethodRepository _allowedMethods;
        private readonly VsSDKExpressionEvaluator _evaluator = new VsSDKExpressionEvaluator();

        [ImportingConstructor]
        public SimplifyStatementValuesController(DebugController debugController, BreakStateAllowedSideEffectsMethodRepository allowedMethods)
        {
            _debugController = debugController;
            _allowedMethods = allowedMethods;
        }

        /// <summary>The values of the current statement, or null when the debugger is not stopped in code it can parse.</summary>
        public StatementVisualizationResult GetCurrentStatementValues(CancellationToken cancellationToken)
        {
            DebuggerBreakParseData parseData = _debugController.CanEvaluateExpressionsNow() ? _debugController.GetUpdatedParseData() : null;
            SyntaxNode node = parseData == null ? null : SimplifyStatementFinder.GetNodeToVisualize(parseData.SyntaxTree, parseData.DebuggerPosition);
            if (node == null)
            {
                return null;
            }
            StackFrame frame = VisualStudioServices.DteDebugger.CurrentStackFrame;
            List<ExpressionWithValue> variables = frame.Locals.Cast<Expression>().Concat(frame.Arguments.Cast<Expression>())
                .Where(e => e.IsValidValue)
                .Select(e => ExpressionWithValue.Create(e.Name, new DebugValue(new DteExpressionDebugProperty(e, e.Name), false)))
                .ToList();
            // The fields (and events) the statement reads, which the visitor asks for by their text
            foreach (string name in node.DescendantNodesAndSelf().OfType<ExpressionSyntax>().Where(e => IsFieldRead(e, parseData.SemanticModel)).Select(e => e.ToString()).Distinct())
            {
                DebugValue value = _evaluator.EvaluateExpression(name);
                if (value != null) variables.Add(ExpressionWithValue.Create(name, value));
            }
            var binder = new ExpressionValueBinder(node, variables, new List<ExpressionWithValue>());
            var visitor = new SimplifyFindExpressionValuesVisitorVS15(cancellationToken, parseData.SemanticModel, binder,
                new DebuggerInvocationResultObtainer(_evaluator, _allowedMethods), new DebuggerRoslynTypeAnalyzer(parseData.SemanticModel, parseData.DebuggerPosition));
            return visitor.FindValues(node);
        }

        private static bool IsFieldRead(ExpressionSyntax e, SemanticModel model) =>
            (e is MemberAccessExpressionSyntax || e is IdentifierNameSyntax && !(e.Parent is MemberAccessExpressionSyntax access && access.Name == e))
            && (model.GetSymbolInfo(e).Symbol is IFieldSymbol || model.GetSymbolInfo(e).Symbol is IEventSymbol);
    }
}
