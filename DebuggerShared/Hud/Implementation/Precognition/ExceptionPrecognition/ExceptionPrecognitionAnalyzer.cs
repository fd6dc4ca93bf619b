using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using DebuggerShared.Visualizer;
using DebuggerShared.Visualizer.ExpressionEvaluation;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using SafeDebuggerShared.Visualizer.Controller;

namespace DebuggerShared.Hud.Implementation.Precognition.ExceptionPrecognition
{
    /// <summary>
    /// Foresees the exceptions ahead of the debugger in the code it stopped in: a member or element of a value that is null
    /// now (<see cref="System.NullReferenceException"/>), an integral division by a value that is zero now
    /// (<see cref="System.DivideByZeroException"/>), where the debugger can read that value now and nothing before the
    /// expression changes it. The analysis is made once per break, when first asked for.
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class ExceptionPrecognitionAnalyzer
    {
        private readonly DebugController _debugController;
        private readonly VsSDKExpressionEvaluator _evaluator = new VsSDKExpressionEvaluator();
        private ExceptionPrecognitionResult _current;

        [ImportingConstructor]
        public ExceptionPrecognitionAnalyzer(DebugController debugController)
        {
            _debugController = debugController;
        }

        /// <summary>The analysis of the current break (made now where there is none yet); null outside break mode.</summary>
        public ExceptionPrecognitionResult GetCurrentAnalysisOrRequestIfUnavailable()
        {
            DebuggerBreakParseData parseData = _debugController.GetUpdatedParseData();
            if (parseData?.DebuggedCodeContext == null)
            {
                return null;
            }
            if (_current?.ParseData != parseData)
            {
                _current = new ExceptionPrecognitionResult(parseData, new ExceptionPrecognitionAnalysis(Analyze(parseData)));
            }
            return _current;
        }

        private IReadOnlyList<ExceptionCausingExpression> Analyze(DebuggerBreakParseData parseData)
        {
            SyntaxNode context = parseData.DebuggedCodeContext;
            var valuesRead = new Dictionary<string, DebugValue>();
            var result = new List<ExceptionCausingExpression>();
            foreach (SyntaxNode node in context.DescendantNodes())
            {
                (ExpressionSyntax operand, System.Func<DebugValue, bool> throws, string exceptionType) = GetThrowingOperand(node, parseData.SemanticModel);
                if (operand == null || !PrecognitionSyntax.IsSideEffectFree(operand)
                    || !PrecognitionSyntax.IsUnchangedUpTo(operand, context, parseData.DebuggerPosition, node))
                {
                    continue;
                }
                string text = operand.ToString();
                if (!valuesRead.TryGetValue(text, out DebugValue value))
                {
                    valuesRead[text] = value = _evaluator.EvaluateExpression(text);
                }
                if (value != null && throws(value))
                {
                    result.Add(new ExceptionCausingExpression(node, exceptionType));
                }
            }
            return result;
        }

        // The operand whose value makes the node throw, how to tell from the value, and the exception; no operand where the
        // node cannot throw so.
        private static (ExpressionSyntax, System.Func<DebugValue, bool>, string) GetThrowingOperand(SyntaxNode node, SemanticModel semanticModel)
        {
            ExpressionSyntax receiver = (node as MemberAccessExpressionSyntax)?.Expression ?? (node as ElementAccessExpressionSyntax)?.Expression;
            if (receiver != null)
            {
                ITypeSymbol type = semanticModel.GetTypeInfo(receiver).Type;
                bool isValue = semanticModel.GetSymbolInfo(receiver).Symbol is ISymbol symbol
                               && (symbol is ILocalSymbol || symbol is IParameterSymbol || symbol is IFieldSymbol || symbol is IPropertySymbol);
                if (isValue && type != null && type.IsReferenceType)
                {
                    return (receiver, value => value.IsNull, typeof(System.NullReferenceException).FullName);
                }
                return (null, null, null);
            }
            if (node is BinaryExpressionSyntax division && (division.IsKind(SyntaxKind.DivideExpression) || division.IsKind(SyntaxKind.ModuloExpression))
                && IsIntegral(semanticModel.GetTypeInfo(division).Type))
            {
                return (division.Right, value => value.DebuggerValueString == "0", typeof(System.DivideByZeroException).FullName);
            }
            return (null, null, null);
        }

        private static bool IsIntegral(ITypeSymbol type)
        {
            switch (type?.SpecialType)
            {
                case SpecialType.System_SByte: case SpecialType.System_Byte: case SpecialType.System_Int16: case SpecialType.System_UInt16:
                case SpecialType.System_Int32: case SpecialType.System_UInt32: case SpecialType.System_Int64: case SpecialType.System_UInt64:
                    return true;
                default:
                    return false;
            }
        }
    }
}
