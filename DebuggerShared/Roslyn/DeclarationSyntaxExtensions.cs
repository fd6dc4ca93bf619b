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

        /// <returns>The type's name as the runtime names it (<c>Namespace.Outer+Inner`1</c>), which the heap's types are listed by.</returns>
        public static string GetFullyQualifiedName(this TypeDeclarationSyntax declaration)
        {
            string name = GetMetadataName(declaration);
            foreach (SyntaxNode ancestor in declaration.Ancestors())
            {
                if (ancestor is TypeDeclarationSyntax containingType)
                    name = GetMetadataName(containingType) + "+" + name;
                else if (ancestor is NamespaceDeclarationSyntax containingNamespace)
                    name = containingNamespace.Name + "." + name;
            }
            return name;
        }

        /// <returns>The type's name as the runtime names it (<c>Namespace.Outer+Inner`1</c>), which the heap's types are listed by.</returns>
        public static string GetFullyQualifiedName(this INamedTypeSymbol type)
        {
            string name = type.MetadataName;
            for (INamedTypeSymbol containing = type.ContainingType; containing != null; containing = containing.ContainingType)
                name = containing.MetadataName + "+" + name;
            return type.ContainingNamespace == null || type.ContainingNamespace.IsGlobalNamespace ? name : type.ContainingNamespace.ToDisplayString() + "." + name;
        }

        private static string GetMetadataName(TypeDeclarationSyntax declaration)
        {
            return declaration.Arity > 0 ? declaration.Identifier.Text + "`" + declaration.Arity : declaration.Identifier.Text;
        }
    }
}
