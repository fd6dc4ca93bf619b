using System.Linq;
using Microsoft.CodeAnalysis;

namespace DebuggerShared.Roslyn
{
    /// <summary>Whether an expression is a LINQ query over <c>IQueryable</c> (run by a query provider, not in memory).</summary>
    public static class IQueryableSyntaxExtensions
    {
        private const string QueryableInterface = "System.Linq.IQueryable";
        private const string QueryableOperators = "System.Linq.Queryable";

        /// <summary>The expression's type is IQueryable (or IQueryable&lt;T&gt;) or implements it.</summary>
        public static bool IsIQueryableType(this SyntaxNode node, SemanticModel model)
        {
            var type = model.GetTypeInfo(node).Type;
            if (type == null)
            {
                return false;
            }
            return IsIQueryable(type) || type.AllInterfaces.Any(IsIQueryable);
        }

        /// <summary>The node calls one of the IQueryable operators (System.Linq.Queryable).</summary>
        public static bool IsIQueryableInvocationExpression(this SyntaxNode node, SemanticModel model)
        {
            if (!(node is Microsoft.CodeAnalysis.CSharp.Syntax.InvocationExpressionSyntax))
            {
                return false;
            }
            var method = model.GetSymbolInfo(node).Symbol as IMethodSymbol;
            return method?.ContainingType?.ToDisplayString() == QueryableOperators;
        }

        private static bool IsIQueryable(ITypeSymbol type)
        {
            return type.OriginalDefinition.ToDisplayString().StartsWith(QueryableInterface) &&
                   (type.Name == "IQueryable");
        }
    }
}
