using System.Collections.Generic;
using System.Linq;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using SolvaVex.Infrastructure.Roslyn;

namespace SolvaVex.StatementVisualization
{
    /// <summary>
    /// Recognizes string concatenations ("a" + b + c, s += x), the operands the compiler hands to string.Concat,
    /// and whether the result depends on a ToString() call in the debugged process.
    /// </summary>
    public class StringConcatAnalyzer
    {
        private readonly SemanticModel _semanticModel;

        public StringConcatAnalyzer(SemanticModel semanticModel)
        {
            _semanticModel = semanticModel;
        }

        /// <summary>
        /// Whether the node is a string concatenation by the built-in string + operator
        /// </summary>
        public bool IsStringConcat(ExpressionSyntax node)
        {
            if (!node.IsKind(SyntaxKind.AddExpression) && !node.IsKind(SyntaxKind.AddAssignmentExpression))
                return false;

            var method = _semanticModel.GetSymbolInfo(node).Symbol as IMethodSymbol;
            return method != null && method.MethodKind == MethodKind.BuiltinOperator &&
                   method.ReturnType.SpecialType == SpecialType.System_String;
        }

        /// <summary>
        /// Gets the operands of a string concatenation, a chain "a + b + c" flattened into its parts
        /// </summary>
        public IEnumerable<ExpressionSyntax> GetOperands(ExpressionSyntax node)
        {
            if (node is AssignmentExpressionSyntax assignment)
                return new[] { assignment.Left, assignment.Right };

            var binary = (BinaryExpressionSyntax)node;
            var leftOperands = IsStringConcat(binary.Left) ? GetOperands(binary.Left) : new[] { binary.Left };
            return leftOperands.Concat(new[] { binary.Right });
        }

        /// <summary>
        /// Whether the concatenation's result comes from string.Concat in the debugged process, rather than from the operands' values:
        /// so it is when an operand is neither a string nor a primitive, and turns into text by its own ToString().
        /// </summary>
        public bool IsCallToStringConcat(IEnumerable<ExpressionSyntax> operands)
        {
            return operands.Select(op => _semanticModel.GetTypeInfo(op).Type)
                .Any(type => type != null && (type.SpecialType == SpecialType.System_Object || !type.IsStringOrPrimitive()));
        }
    }
}
