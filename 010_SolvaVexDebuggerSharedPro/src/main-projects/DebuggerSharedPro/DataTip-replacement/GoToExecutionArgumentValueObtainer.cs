using System.ComponentModel.Composition;
using System.Linq;
using DebuggerShared.Extension_Methods;
using DebuggerShared.Roslyn;
using DebuggerShared.Services;
using DebuggerShared.Visualizer;
using DebuggerShared.Visualizer.ExpressionEvaluation;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using SafeDebuggerShared.Visualizer.Controller;
using SolvaVex.Infrastructure.DataValues;
using SolvaVex.StatementVisualization;

namespace SolvaVex.DebuggerSharedPro.Visualizer.DataTip_replacement
{
    /// <summary>
    /// The values that the statement the debugger stands on passes to a method it calls ("go to execution": the called
    /// method's parameters show the values of the call's arguments, evaluated in the current frame without side effects).
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class GoToExecutionArgumentValueObtainer
    {
        private readonly DebugController _debugController;

        [ImportingConstructor]
        public GoToExecutionArgumentValueObtainer(DebugController debugController)
        {
            _debugController = debugController;
        }

        /// <summary>Whether the parameter is one of a method (or constructor) that the current statement calls.</summary>
        public bool IsNodePartOfGoToExecutionParameterList(ParameterSyntax parameter)
        {
            return FindPassedExpression(parameter) != null;
        }

        /// <summary>The value the current statement passes for the parameter, named after it (no value where none is passed).</summary>
        public ExpressionWithValue ObtainValue(ParameterSyntax parameter)
        {
            ExpressionSyntax passed = FindPassedExpression(parameter);
            if (passed == null)
            {
                return new ExpressionWithValue(parameter, null);
            }
            IDataValue value = VisualStudioServices.DteDebugger.EvaluateWithoutSideEffects(passed.AugmentToString(),
                VsSDKExpressionEvaluator.EvaluationTimeoutMilliseconds);
            return new ExpressionWithValue(passed, value?.ChangeDisplayName(parameter.Identifier.ValueText));
        }

        private ExpressionSyntax FindPassedExpression(ParameterSyntax parameter)
        {
            var parameterList = parameter?.Parent as ParameterListSyntax;
            var method = parameterList?.Parent as BaseMethodDeclarationSyntax;
            if (method == null || !_debugController.CanEvaluateExpressionsNow())
            {
                return null;
            }
            DebuggerBreakParseData parseData = _debugController.GetUpdatedParseData();
            StatementSyntax statement = parseData?.NextStatementToExecute;
            if (statement == null)
            {
                return null;
            }
            int index = parameterList.Parameters.IndexOf(parameter);
            // The calls of the statement itself, not of the statements it holds (an if's or a loop's body).
            foreach (SyntaxNode call in statement.DescendantNodes(n => n == statement || !(n is StatementSyntax))
                         .Where(n => n is InvocationExpressionSyntax || n is ObjectCreationExpressionSyntax))
            {
                var target = parseData.SemanticModel.GetSymbolInfo(call).Symbol as IMethodSymbol;
                if (target == null || !IsDeclaredBy(target.ReducedFrom ?? target, method))
                {
                    continue;
                }
                ExpressionSyntax passed = GetArgument(call, target, index, parameter);
                if (passed != null)
                {
                    return passed;
                }
            }
            return null;
        }

        private static bool IsDeclaredBy(IMethodSymbol method, BaseMethodDeclarationSyntax declaration)
        {
            return method.OriginalDefinition.DeclaringSyntaxReferences.Any(reference =>
                reference.Span == declaration.Span &&
                (reference.SyntaxTree == declaration.SyntaxTree || reference.SyntaxTree.FilePath == declaration.SyntaxTree.FilePath));
        }

        private static ExpressionSyntax GetArgument(SyntaxNode call, IMethodSymbol target, int index, ParameterSyntax parameter)
        {
            ArgumentListSyntax arguments = (call as InvocationExpressionSyntax)?.ArgumentList ?? (call as ObjectCreationExpressionSyntax)?.ArgumentList;
            if (target.ReducedFrom != null)
            {
                // An extension method called on its first argument: that argument is the receiver.
                if (index == 0)
                {
                    return ((call as InvocationExpressionSyntax)?.Expression as MemberAccessExpressionSyntax)?.Expression;
                }
                index--;
            }
            string name = parameter.Identifier.ValueText;
            ArgumentSyntax named = arguments?.Arguments.FirstOrDefault(a => a.NameColon?.Name.Identifier.ValueText == name);
            if (named != null)
            {
                return named.Expression;
            }
            if (arguments != null && index < arguments.Arguments.Count && arguments.Arguments[index].NameColon == null &&
                parameter.Modifiers.All(m => m.ValueText != "params"))
            {
                return arguments.Arguments[index].Expression;
            }
            return parameter.Default?.Value;
        }
    }
}
