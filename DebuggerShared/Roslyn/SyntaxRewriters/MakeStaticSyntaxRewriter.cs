using System.Linq;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;

namespace DebuggerShared.Roslyn.SyntaxRewriters
{
    /// <summary>
    /// Makes an instance method static: the instance becomes its last parameter, <c>this_SolvaVex</c>, and every use of
    /// <c>this</c> (written, or implied by an instance member named alone) goes through that parameter.
    /// </summary>
    public class MakeStaticSyntaxRewriter : CSharpSyntaxRewriter
    {
        public const string ThisParameterName = "this_SolvaVex";
        private readonly SemanticModel _semanticModel;
        private INamedTypeSymbol _instanceType;

        public MakeStaticSyntaxRewriter(SemanticModel semanticModel)
        {
            _semanticModel = semanticModel;
        }

        public override SyntaxNode VisitMethodDeclaration(MethodDeclarationSyntax node)
        {
            if (_instanceType != null || node.Modifiers.Any(SyntaxKind.StaticKeyword))
            {
                return base.VisitMethodDeclaration(node);
            }
            _instanceType = _semanticModel.GetDeclaredSymbol(node).ContainingType;
            var method = (MethodDeclarationSyntax)base.VisitMethodDeclaration(node);
            ParameterSyntax thisParameter = SyntaxFactory.Parameter(SyntaxFactory.Identifier(ThisParameterName))
                .WithType(SyntaxFactory.ParseTypeName(_instanceType.ToDisplayString(SymbolDisplayFormat.FullyQualifiedFormat) + " "));
            return method
                .AddModifiers(SyntaxFactory.Token(SyntaxKind.StaticKeyword).WithTrailingTrivia(SyntaxFactory.Space))
                .AddParameterListParameters(thisParameter);
        }

        public override SyntaxNode VisitThisExpression(ThisExpressionSyntax node)
        {
            return _instanceType == null ? (SyntaxNode)node : SyntaxFactory.IdentifierName(ThisParameterName).WithTriviaFrom(node);
        }

        public override SyntaxNode VisitIdentifierName(IdentifierNameSyntax node)
        {
            if (_instanceType == null || IsQualifiedOrNamed(node))
            {
                return base.VisitIdentifierName(node);
            }
            ISymbol symbol = _semanticModel.GetSymbolInfo(node).Symbol;
            bool isInstanceMember = symbol != null && !symbol.IsStatic &&
                (symbol is IFieldSymbol || symbol is IPropertySymbol || symbol is IMethodSymbol || symbol is IEventSymbol) &&
                symbol.ContainingType != null && IsInstanceTypeOrBase(symbol.ContainingType);
            if (!isInstanceMember || (symbol is IMethodSymbol method && method.MethodKind == MethodKind.LocalFunction))
            {
                return base.VisitIdentifierName(node);
            }
            return SyntaxFactory.MemberAccessExpression(SyntaxKind.SimpleMemberAccessExpression,
                SyntaxFactory.IdentifierName(ThisParameterName), node.WithoutTrivia()).WithTriviaFrom(node);
        }

        private static bool IsQualifiedOrNamed(IdentifierNameSyntax node)
        {
            switch (node.Parent)
            {
                case MemberAccessExpressionSyntax memberAccess: return memberAccess.Name == node;
                case QualifiedNameSyntax qualifiedName: return qualifiedName.Right == node;
                case MemberBindingExpressionSyntax _:
                case NameEqualsSyntax _:
                case NameColonSyntax _:
                    return true;
                case AssignmentExpressionSyntax assignment:
                    return assignment.Left == node && assignment.Parent is InitializerExpressionSyntax;
                default: return false;
            }
        }

        private bool IsInstanceTypeOrBase(INamedTypeSymbol type)
        {
            for (INamedTypeSymbol current = _instanceType; current != null; current = current.BaseType)
            {
                if (SymbolEqualityComparer.Default.Equals(current.OriginalDefinition, type.OriginalDefinition))
                {
                    return true;
                }
            }
            return false;
        }
    }
}
