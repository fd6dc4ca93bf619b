/*
 * Finds what to show in a debugger data tip for a hovered syntax token while predicting code that
 * has not run yet. GetSpanAndEvaluation maps the token to a highlight span, a display text, a node
 * to evaluate and an evaluation source. GetDataTipPosition then picks a value source from that
 * result: the repository's expression view models, the go-to-execution argument obtainer, or live
 * debugger evaluation of the text. A null text from the mapping means no data tip is produced.
 */
using System.ComponentModel.Composition;
using System.Linq;
using DebuggerShared.Hud.Implementation.Precognition.PredictEndOfMethod;
using DebuggerShared.Hud.Implementation.Simplify;
using DebuggerShared.Roslyn;
using DebuggerShared.Roslyn.Extensions;
using DebuggerShared.Services.ErrorNotification;
using DebuggerShared.Visualizer.Factory;
using DebuggerShared.Visualizer.StatementsVisualization.Model;
using DebuggerShared.Visualizer.StatementsVisualization.Model.ExpressionModel;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Extensions;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using Microsoft.CodeAnalysis.Text;
using SolvaVex.Infrastructure.Common;
using SolvaVex.Infrastructure.DataValues;
using SafeDebuggerShared.Visualizer.DataTip_replacement;
using DebuggerExtensions = DebuggerShared.Extension_Methods.DebuggerExtensions;
using VisualStudioServices = DebuggerShared.Services.VisualStudioServices;

namespace SolvaVex.DebuggerSharedPro.Visualizer.DataTip_replacement
{
    /// <summary>
    /// Exported to MEF as a single shared instance, so every importer gets this one obtainer.
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class PredictDataTipInfoObtainer : IDataTipInfoObtainer
    {
        /// <summary>
        /// Used both to decide whether a parameter qualifies (GetSpanAndEvaluation) and to fetch
        /// its value (GetDataTipPosition).
        /// </summary>
        private readonly GoToExecutionArgumentValueObtainer _goToExecutionArgumentValueObtainer;

        [ImportingConstructor]
        public PredictDataTipInfoObtainer(GoToExecutionArgumentValueObtainer goToExecutionArgumentValueObtainer)
        {
            try
            {
                _goToExecutionArgumentValueObtainer = goToExecutionArgumentValueObtainer;
            }
            catch (System.Exception exception)
            {
                ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI("Error in MEF ctor", exception);
            }
        }

        /// <summary>
        /// Returns null whenever no value can be produced, so callers must treat null as "no data
        /// tip".
        /// </summary>
        public DataTipInfo GetDataTipPosition(SemanticModel semanticModel, SyntaxTree syntaxTree, SyntaxToken token,
            CompleteExpressionViewModelRepository repository)
        {
            (TextSpan span, string text, SyntaxNode nodeToEvaluate,
                    EvaluateSource evaluateSource) =
                GetSpanAndEvaluation(semanticModel, syntaxTree, token, repository);
            // A null text is the signal from GetSpanAndEvaluation that the token should get no
            // data tip, such as literals, `var` or unsupported tokens.
            if (text == null)
            {
                return null;
            }

            switch (evaluateSource)
            {
                case EvaluateSource.ExpressionRepository:
                    // The hovered token's own text is passed on, and it becomes the display name
                    // when the node is a local declaration.
                    IDataValue value = EvaluateExpression(repository, nodeToEvaluate, token.ToString());
                    return value != null ? new DataTipInfo(SolvaVexContext.DataTip, syntaxTree, span, value, true, text) : null;
                case EvaluateSource.GoToExecutionArgument:
                    // nodeToEvaluate is a ParameterSyntax here, because that is the only node
                    // GetSpanAndEvaluation returns with this source.
                    IDataValue value2 = _goToExecutionArgumentValueObtainer.ObtainValue(nodeToEvaluate as ParameterSyntax).Value;
                    return value2 != null ? new DataTipInfo(SolvaVexContext.DataTip, syntaxTree, span, value2, true, text) : null;
                case EvaluateSource.EvaluateText:
                {
                    // Reached only for a bare identifier token whose parent is not an expression,
                    // and the case is logged for investigation before evaluating.
                    Guard.Info(
                        string.Format("Why we would ever do historical evaluation in Predict. Is this a bug? Investigate how we got here. text={0} token={1} nodeToEvaluate={2}",
                            text, token, nodeToEvaluate?.ToString() ?? "null"));
                    IDataValue value3 = EvaluateText(text);
                    return value3 != null ?
                        new DataTipInfo(SolvaVexContext.DataTip, syntaxTree, span, value3, true, text) : null;
                }
            }
            return null;
        }

        /// <summary>
        /// Tells GetDataTipPosition which value source to use for the node returned by
        /// GetSpanAndEvaluation.
        /// </summary>
        public enum EvaluateSource
        {
            ExpressionRepository,
            EvaluateText,
            GoToExecutionArgument,
        }

        /// <summary>
        /// Widens the hovered token to the expression a user most likely means. For example,
        /// hovering `Bar` in `a.Bar()` moves first to `a.Bar` and then to the whole invocation,
        /// with the invocation's span. In an assignment the left side supplies the label and span
        /// while the right side is evaluated.
        /// </summary>
        public (TextSpan span, string text, SyntaxNode nodeToEvaluate, EvaluateSource evaluateSource) GetSpanAndEvaluation(SemanticModel semanticModel, SyntaxTree syntaxTree, SyntaxToken token, CompleteExpressionViewModelRepository repository)
        {
            ExpressionSyntax node = token.Parent as ExpressionSyntax;
            // A token directly inside an argument list, such as `(`, is mapped to the invoked
            // expression, so `Foo(x)` resolves to `Foo`.
            if (node == null && token.Parent.IsKind(SyntaxKind.ArgumentList))
            {
                node = (token.Parent.Parent as InvocationExpressionSyntax)?.Expression;
            }

            if (node == null)
            {
                // A token in a local declaration that is not itself an expression, such as the
                // declared name or `=`, labels the first declarator and evaluates the whole
                // statement.
                var localDeclarationStatement = token.GetFirstAncestor<LocalDeclarationStatementSyntax>();
                if (localDeclarationStatement != null)
                {
                    var span = token.Span;

                    var variableDeclarationExpression = localDeclarationStatement
                        .DescendantNodesAndSelf().OfType<VariableDeclaratorSyntax>().FirstOrDefault();

                    if (variableDeclarationExpression != null)
                    {
                        span = variableDeclarationExpression.Identifier.Span;
                    }

                    return (span, variableDeclarationExpression.Identifier.ToString(), localDeclarationStatement, EvaluateSource.ExpressionRepository);
                }

                if (token.Parent is ParameterSyntax)
                {
                    var parameter = token.Parent as ParameterSyntax;
                    // A parameter qualifies only when it belongs to a go-to-execution parameter
                    // list; other parameters fall through to the identifier check.
                    if (_goToExecutionArgumentValueObtainer.IsNodePartOfGoToExecutionParameterList(parameter))
                    {
                        return (parameter.Span, token.ToString(), parameter, EvaluateSource.GoToExecutionArgument);
                    }
                }

                // Method declaration names are excluded so that hovering a method's own name
                // produces no evaluation.
                if (token.IsKind(SyntaxKind.IdentifierToken) && !(token.Parent is BaseMethodDeclarationSyntax))
                {
                    return (token.Span, token.ToString(), null, EvaluateSource.EvaluateText);
                }

                return (default(TextSpan), null, null, EvaluateSource.ExpressionRepository);
            }

            // Literals already show their value in code, so they get no data tip.
            if (node.IsAnyLiteralExpression())
            {
                return (default(TextSpan), null, null, EvaluateSource.ExpressionRepository);
            }

            string text = (node as SyntaxNode).AugmentToString();
            TextSpan span2 = token.Span;
            // Moves from the member name to the whole `a.b` or `a->b` access so the receiver is
            // included in the evaluated text.
            if (node.IsRightSideOfDotOrArrow())
            {
                node = (ExpressionSyntax)node.Parent;
                text = node.AugmentToString();
            }
            if (node is MemberAccessExpressionSyntax || node is IdentifierNameSyntax)
            {
                if (node.Parent is InvocationExpressionSyntax)
                {
                    node = node.Parent as InvocationExpressionSyntax;
                    text = node.AugmentToString();
                    span2 = node.Span;
                }
            }
            // For `x = y` the tip is labelled and placed at `x` but shows the value computed for
            // `y`.
            if (node.IsKind(SyntaxKind.SimpleAssignmentExpression))
            {
                text = ((node as AssignmentExpressionSyntax).Left as SyntaxNode).AugmentToString();
                span2 = (node as AssignmentExpressionSyntax).Left.Span;
                node = (node as AssignmentExpressionSyntax).Right;
            }
            else if (node.Parent is AssignmentExpressionSyntax  && ((node.Parent as AssignmentExpressionSyntax).Left.DescendantNodesAndSelf().Contains(node)))
            {
                // The same relabelling applies when the hovered node lies anywhere inside the left
                // side of an assignment, such as `a.b` in `a.b = 5`.
                var assignmentExpression = (node.Parent as AssignmentExpressionSyntax);
                text = (assignmentExpression.Left as SyntaxNode).AugmentToString();
                node = assignmentExpression.Right;
                span2 = assignmentExpression.Left.Span;
            }
            else if (node is BinaryExpressionSyntax)
            {
                // For a binary expression, typically hovered at its operator, the whole expression
                // is highlighted instead of only the operator token.
                span2 = (node as SyntaxNode).Span;
            }
            else if (node.IsKind(SyntaxKind.AddAssignmentExpression))
            {
                // For `x += y` only the label and span move to `x`, and the node stays the whole
                // assignment.
                span2 = ((node as AssignmentExpressionSyntax).Left as SyntaxNode).Span;
                text = (node as AssignmentExpressionSyntax).Left.ToString();
            }

            // Non-type nodes give null here, so `?? true` keeps them; type syntax is kept unless
            // it is the `var` keyword, which has no value.
            if (!(node as TypeSyntax)?.IsVar ?? true)
            {
                return (span2, text, node, EvaluateSource.ExpressionRepository);
            }
            return (default(TextSpan), null, null, EvaluateSource.ExpressionRepository);
        }

        private static IDataValue EvaluateText(string text)
        {
            // Evaluates in the live debugger, allowing side effects, with 10000 as the evaluation
            // limit passed to the extension.
            return DebuggerExtensions.EvaluateWithSideEffects(VisualStudioServices.DteDebugger, text, 10000);
        }

        private static IDataValue EvaluateExpression(CompleteExpressionViewModelRepository repository, SyntaxNode node,
            string text)
        {
            // No node means nothing to look up, which covers the identifier path that returns a
            // null node.
            if (node == null)
            {
                return null;
            }

            // Returns null when the repository has no view model covering the node; every later
            // step tolerates that.
            CompleteExpressionViewModel completeExpressionViewModel = repository.GetCorrespondingViewModel(node, true);
            ExpressionViewModel expressionViewModel = null;
            string text2 = null;
            // For a local declaration the value shown is that of the first initializer, so a
            // declaration without `= ...` yields no tip.
            if (node is LocalDeclarationStatementSyntax && completeExpressionViewModel != null)
            {
                var expressionSyntax = node.DescendantNodesAndSelf().OfType<EqualsValueClauseSyntax>().FirstOrDefault()
                    ?.Value;
                if (expressionSyntax != null)
                {
                    expressionViewModel = completeExpressionViewModel?.GetExpressionViewModelFor(expressionSyntax);
                    text2 = text;
                }
            }
            else
            {
                // For other nodes the node's own source text becomes the display name.
                expressionViewModel = completeExpressionViewModel?.GetExpressionViewModelFor(node);
                text2 = node.ToString();
            }

            if (expressionViewModel != null)
            {
                // Relabels the stored value so the tip shows the chosen text rather than the
                // expression the value was recorded under.
                return expressionViewModel.ExpressionWithValue.Value.ChangeDisplayName(text2);
            }

            return null;
        }
    }
}
