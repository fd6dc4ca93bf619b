using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;

namespace DebuggerShared.Roslyn.SyntaxRewriters
{
    /// <summary>
    /// Qualifies with their type the static members that a file's <c>using static</c> lets it name alone: code taken out of
    /// its file (to be compiled where that directive does not hold) still finds them.
    /// </summary>
    public class StaticUsingRewriter : CSharpSyntaxRewriter
    {
        private readonly SemanticModel _semanticModel;

        public StaticUsingRewriter(SemanticModel semanticModel)
        {
            _semanticModel = semanticModel;
        }

        public override SyntaxNode VisitIdentifierName(IdentifierNameSyntax node)
        {
            bool isQualified = (node.Parent is MemberAccessExpressionSyntax memberAccess && memberAccess.Name == node) ||
                               (node.Parent is QualifiedNameSyntax qualifiedName && qualifiedName.Right == node) ||
                               node.Parent is MemberBindingExpressionSyntax || node.Parent is NameColonSyntax || node.Parent is NameEqualsSyntax;
            ISymbol symbol = isQualified ? null : _semanticModel.GetSymbolInfo(node).Symbol;
            if (symbol == null || !symbol.IsStatic || symbol.ContainingType == null || symbol is ITypeSymbol ||
                (symbol is IMethodSymbol method && method.MethodKind == MethodKind.LocalFunction) ||
                IsEnclosingTypeOrItsBase(node, symbol.ContainingType))
            {
                return base.VisitIdentifierName(node);
            }
            return SyntaxFactory.MemberAccessExpression(SyntaxKind.SimpleMemberAccessExpression,
                SyntaxFactory.ParseExpression(symbol.ContainingType.ToDisplayString(SymbolDisplayFormat.FullyQualifiedFormat)),
                node.WithoutTrivia()).WithTriviaFrom(node);
        }

        private bool IsEnclosingTypeOrItsBase(SyntaxNode node, INamedTypeSymbol type)
        {
            for (INamedTypeSymbol enclosing = _semanticModel.GetEnclosingSymbol(node.SpanStart)?.ContainingType; enclosing != null; enclosing = enclosing.ContainingType)
            {
                for (INamedTypeSymbol current = enclosing; current != null; current = current.BaseType)
                {
                    if (SymbolEqualityComparer.Default.Equals(current.OriginalDefinition, type.OriginalDefinition))
                    {
                        return true;
                    }
                }
            }
            return false;
        }
    }
}
