using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;

namespace SolvaVex.DebuggerSharedPro.Services.JittedCodeEvaluator.Rewriters
{
    /// <summary>
    /// Makes the extracted method non-generic: its type parameters are the stopped frame's own (extract method names them
    /// alike), which the expression evaluator compiles the query with as concrete types (the woven query is closed over
    /// them by <c>typeof</c>), so the method drops its type parameter list and constraints.
    /// </summary>
    public class GenericTypeToConcreteTypeRewriter : CSharpSyntaxRewriter
    {
        public GenericTypeToConcreteTypeRewriter(SemanticModel semanticModel)
        {
        }

        public override SyntaxNode VisitMethodDeclaration(MethodDeclarationSyntax node)
        {
            var method = (MethodDeclarationSyntax)base.VisitMethodDeclaration(node);
            if (node.TypeParameterList == null)
            {
                return method;
            }
            return method.WithTypeParameterList(null)
                .WithConstraintClauses(default(SyntaxList<TypeParameterConstraintClauseSyntax>))
                .WithIdentifier(method.Identifier.WithTrailingTrivia(node.TypeParameterList.GetTrailingTrivia()));
        }
    }
}
