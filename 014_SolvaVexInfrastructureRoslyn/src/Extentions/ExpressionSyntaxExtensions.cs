using Microsoft.CodeAnalysis.CSharp.Syntax;

// The project's own copies of the Roslyn workspace helpers that 010's callers reach through
// Microsoft.CodeAnalysis.CSharp.Extensions (Roslyn keeps its own internal).
namespace Microsoft.CodeAnalysis.CSharp.Extensions
{
    public static class ExpressionSyntaxExtensions
    {
        /// <summary>Whether the expression is a literal: a number, string, character, true, false, null or default.</summary>
        public static bool IsAnyLiteralExpression(this ExpressionSyntax expression)
        {
            return expression is LiteralExpressionSyntax;
        }

        /// <summary>Whether the expression is the name after a dot or an arrow (<c>b</c> in <c>a.b</c>, <c>a?.b</c>, <c>a-&gt;b</c>, <c>A.b</c>).</summary>
        public static bool IsRightSideOfDotOrArrow(this ExpressionSyntax expression)
        {
            if (expression == null)
            {
                return false;
            }
            switch (expression.Parent)
            {
                case MemberAccessExpressionSyntax memberAccess:
                    return memberAccess.Name == expression;
                case MemberBindingExpressionSyntax memberBinding:
                    return memberBinding.Name == expression;
                case QualifiedNameSyntax qualifiedName:
                    return qualifiedName.Right == expression;
                case AliasQualifiedNameSyntax aliasQualifiedName:
                    return aliasQualifiedName.Name == expression;
                default:
                    return false;
            }
        }
    }
}
