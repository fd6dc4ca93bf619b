using System.Linq;
using DebuggerShared.ContextActions;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;

namespace DebuggerShared.Commands.QuickActions.Context
{
    /// <summary>What the caret's quick actions ask of the code under the caret.</summary>
    public static class CaretContextDataExtensions
    {
        /// <summary>
        /// Whether the expression under the caret is a value the debugger can read without calling the program's methods:
        /// a local, parameter, field or property, or an operation on such values, of a known type, with no call, object
        /// creation or assignment in it.
        /// </summary>
        public static bool CanEvaluateExpressionUnderCaret(this CaretContextData context)
        {
            if (context.ExpressionUnderCaret == null || string.IsNullOrWhiteSpace(context.ExpressionText))
            {
                return false;
            }

            var type = context.SymbolTypeUnderCaret;
            if (type == null || type.TypeKind == TypeKind.Error || type.SpecialType == SpecialType.System_Void)
            {
                return false;
            }

            // A value, or an operation on values (its symbol is the operator); not a type, namespace or method group.
            var symbol = context.SymbolUnderCaret;
            if (symbol != null && !(symbol is ILocalSymbol || symbol is IParameterSymbol || symbol is IFieldSymbol || symbol is IPropertySymbol ||
                                    symbol is IMethodSymbol method && (method.MethodKind == MethodKind.BuiltinOperator || method.MethodKind == MethodKind.UserDefinedOperator)))
            {
                return false;
            }

            return !context.ExpressionUnderCaret.DescendantNodesAndSelf().Any(n =>
                n is InvocationExpressionSyntax || n is ObjectCreationExpressionSyntax || n is AssignmentExpressionSyntax ||
                n.IsKind(SyntaxKind.PreIncrementExpression) || n.IsKind(SyntaxKind.PreDecrementExpression) ||
                n.IsKind(SyntaxKind.PostIncrementExpression) || n.IsKind(SyntaxKind.PostDecrementExpression));
        }

        /// <summary>
        /// Whether the value under the caret can be read where the debugger stands, as the caret and the next statement
        /// lie: false when the caret is on the variable that the next statement to execute is still declaring (it has
        /// no value yet), true otherwise.
        /// </summary>
        public static bool IsCaretAndNextStatementAVariableDeclaration(this CaretContextData context)
        {
            if (!context.CaretOnCurrentInstruction || context.SymbolUnderCaret == null || context.NodeUnderCaret == null)
            {
                return true;
            }

            var declarator = context.NodeUnderCaret.AncestorsAndSelf().OfType<VariableDeclaratorSyntax>().FirstOrDefault();
            if (declarator == null || context.SemanticModel == null)
            {
                return true;
            }

            // The caret may stand in the declarator's initializer, on another value than the one declared.
            return !context.SymbolUnderCaret.Equals(context.SemanticModel.GetDeclaredSymbol(declarator));
        }
    }
}
