using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;

namespace SolvaVex.Infrastructure.Roslyn
{
    public static class SemanticModelExtensions
    {
        /// <summary>
        /// Binds an expression, as if it were written at the given position, and gets its symbol
        /// </summary>
        public static SymbolInfo GetSpeculativeSymbolInfo(this SemanticModel semanticModel, int position, ExpressionSyntax expression)
        {
            return semanticModel.GetSpeculativeSymbolInfo(position, expression, SpeculativeBindingOption.BindAsExpression);
        }

        /// <summary>
        /// Binds an expression, as if it were written at the given position, and gets its type
        /// </summary>
        public static TypeInfo GetSpeculativeTypeInfo(this SemanticModel semanticModel, int position, ExpressionSyntax expression)
        {
            return semanticModel.GetSpeculativeTypeInfo(position, expression, SpeculativeBindingOption.BindAsExpression);
        }
    }
}
