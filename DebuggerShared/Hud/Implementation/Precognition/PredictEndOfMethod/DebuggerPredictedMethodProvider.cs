using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using DebuggerShared.Services;
using DebuggerShared.Visualizer;
using EnvDTE;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using SafeDebuggerShared.Visualizer.Controller;

namespace DebuggerShared.Hud.Implementation.Precognition.PredictEndOfMethod
{
    /// <summary>
    /// The method the debugger is stopped in, with the values of its arguments as the debugger shows them. Only values
    /// the debugger writes as C# literals (numbers, bools, strings, null) can be handed to the interpreter; a method
    /// with another argument is not predicted.
    /// </summary>
    [Export(typeof(IPredictedMethodProvider))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class DebuggerPredictedMethodProvider : IPredictedMethodProvider
    {
        private readonly DebugController _debugController;

        [ImportingConstructor]
        public DebuggerPredictedMethodProvider(DebugController debugController)
        {
            _debugController = debugController;
        }

        public PredictedMethod GetCurrentMethod()
        {
            DebuggerBreakParseData parseData = _debugController.CanEvaluateExpressionsNow() ? _debugController.GetUpdatedParseData() : null;
            var method = parseData?.DebuggedCodeContext as MethodDeclarationSyntax;
            if (method == null || method.Body == null)
            {
                return null;
            }
            IMethodSymbol symbol = parseData.SemanticModel.GetDeclaredSymbol(method);
            Expressions arguments = VisualStudioServices.DteDebugger.CurrentStackFrame.Arguments;
            var values = new List<object>();
            foreach (IParameterSymbol parameter in symbol.Parameters)
            {
                Expression argument = arguments.Cast<Expression>().FirstOrDefault(a => a.Name == parameter.Name);
                object value;
                if (argument == null || !TryParseLiteral(argument.Value, parameter.Type, out value))
                {
                    return null;
                }
                values.Add(value);
            }
            return new PredictedMethod(method, parseData.SemanticModel, values);
        }

        private static bool TryParseLiteral(string text, ITypeSymbol type, out object value)
        {
            value = null;
            ExpressionSyntax expression = SyntaxFactory.ParseExpression(text);
            bool negative = expression is PrefixUnaryExpressionSyntax prefix && prefix.IsKind(SyntaxKind.UnaryMinusExpression);
            var literal = (negative ? ((PrefixUnaryExpressionSyntax)expression).Operand : expression) as LiteralExpressionSyntax;
            if (literal == null || expression.ContainsDiagnostics)
            {
                return false;
            }
            object constant = literal.Token.Value;
            if (constant == null)
            {
                return !type.IsValueType;
            }
            Type target = Type.GetType(type.ContainingNamespace?.ToDisplayString() + "." + type.MetadataName);
            if (target == null || !(constant is IConvertible))
            {
                return false;
            }
            value = Convert.ChangeType(constant, target, System.Globalization.CultureInfo.InvariantCulture);
            if (negative)
            {
                value = value is double d ? (object)(-d)
                    : value is float f ? (object)(-f)
                    : Convert.ChangeType(-Convert.ToDecimal(value), target, System.Globalization.CultureInfo.InvariantCulture);
            }
            return true;
        }
    }
}
