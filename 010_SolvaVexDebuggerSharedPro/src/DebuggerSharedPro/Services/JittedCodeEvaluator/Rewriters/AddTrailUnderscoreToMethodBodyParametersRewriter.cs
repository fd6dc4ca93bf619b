using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;

namespace SolvaVex.DebuggerSharedPro.Services.JittedCodeEvaluator.Rewriters
{
    /// <summary>
    /// Renames, in the method's body, each use of one of the method's parameters to end with <c>_SolvaVex</c>
    /// (<c>items</c> becomes <c>items_SolvaVex</c>), the name of the query delegate's parameter that stands for it: the
    /// delegate, compiled in the stopped frame, then reads its parameters and not the frame's variables of the same name.
    /// </summary>
    public class AddTrailUnderscoreToMethodBodyParametersRewriter : CSharpSyntaxRewriter
    {
        private readonly SemanticModel _semanticModel;

        public AddTrailUnderscoreToMethodBodyParametersRewriter(SemanticModel semanticModel)
        {
            _semanticModel = semanticModel;
        }

        public override SyntaxNode VisitIdentifierName(IdentifierNameSyntax node)
        {
            string name = node.Identifier.ValueText;
            if (_semanticModel.GetSymbolInfo(node).Symbol is IParameterSymbol parameter &&
                parameter.ContainingSymbol is IMethodSymbol method && method.MethodKind == MethodKind.Ordinary &&
                !name.EndsWith(JittedCodeEvaluator.SolvaVexFieldName))
            {
                return node.WithIdentifier(SyntaxFactory.Identifier(name + JittedCodeEvaluator.SolvaVexFieldName).WithTriviaFrom(node.Identifier));
            }
            return base.VisitIdentifierName(node);
        }
    }
}
