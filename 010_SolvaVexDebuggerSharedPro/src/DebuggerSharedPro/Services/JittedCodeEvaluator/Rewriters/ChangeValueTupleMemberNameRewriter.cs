using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;

namespace SolvaVex.DebuggerSharedPro.Services.JittedCodeEvaluator.Rewriters
{
    /// <summary>
    /// Reads a value tuple's named elements by their underlying names (<c>t.Count</c> becomes <c>t.Item2</c>): the
    /// element names live only in the source, not in the woven query's types.
    /// </summary>
    public class ChangeValueTupleMemberNameRewriter : CSharpSyntaxRewriter
    {
        private readonly SemanticModel _semanticModel;

        public ChangeValueTupleMemberNameRewriter(SemanticModel semanticModel)
        {
            _semanticModel = semanticModel;
        }

        public override SyntaxNode VisitMemberAccessExpression(MemberAccessExpressionSyntax node)
        {
            var visited = (MemberAccessExpressionSyntax)base.VisitMemberAccessExpression(node);
            if (_semanticModel.GetSymbolInfo(node).Symbol is IFieldSymbol field && field.ContainingType.IsTupleType &&
                field.CorrespondingTupleField != null && field.Name != field.CorrespondingTupleField.Name)
            {
                return visited.WithName(SyntaxFactory.IdentifierName(field.CorrespondingTupleField.Name).WithTriviaFrom(node.Name));
            }
            return visited;
        }
    }
}
