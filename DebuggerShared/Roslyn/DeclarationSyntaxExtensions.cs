using System.Linq;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;

namespace DebuggerShared.Roslyn
{
    public static class DeclarationSyntaxExtensions
    {
        /// <returns>The body of a method, constructor, operator or accessor declaration (its block, or its expression
        /// body), where the debugger enters it; null for any other node or a declaration without a body.</returns>
        public static SyntaxNode GetAssociatedBlock(this SyntaxNode declaration)
        {
            switch (declaration)
            {
                case BaseMethodDeclarationSyntax method:
                    return (SyntaxNode)method.Body ?? method.ExpressionBody?.Expression;
                case AccessorDeclarationSyntax accessor:
                    return (SyntaxNode)accessor.Body ?? accessor.ExpressionBody?.Expression;
                default:
                    return null;
            }
        }

        /// <summary>Whether the property declares a set accessor.</summary>
        public static bool HasSetter(this PropertyDeclarationSyntax property)
        {
            return property.AccessorList != null && property.AccessorList.Accessors.Any(accessor => accessor.IsKind(SyntaxKind.SetAccessorDeclaration));
        }
    }
}
