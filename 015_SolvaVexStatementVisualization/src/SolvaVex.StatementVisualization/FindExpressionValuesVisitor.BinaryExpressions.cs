using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;

namespace SolvaVex.StatementVisualization
{
    public abstract partial class FindExpressionValuesVisitor
    {
        #region Visiting BinaryExpression
        public override void VisitBinaryExpression(BinaryExpressionSyntax node)
        {
            if (node.IsKind(SyntaxKind.AsExpression))
            {
                HandleAsExpression(node);
                return;
            }
            if (node.IsKind(SyntaxKind.IsExpression))
            {
                HandleIsExpression(node);
                return;
            }
            if (TryHandleOverloadedOperator(node)) return;
            if (TryHandleWithStringConcat(node)) return;

            switch (node.Kind())
            {
                case SyntaxKind.EqualsExpression:
                case SyntaxKind.NotEqualsExpression:
                    HandleEqualsOrNotEquals(node);
                    break;
                case SyntaxKind.LogicalAndExpression:
                case SyntaxKind.LogicalOrExpression:
                case SyntaxKind.CoalesceExpression:
                    HandleShortCircuitingBinaryExpression(node);
                    break;
                default:
                    HandleRegularBinaryExpression(node);
                    break;
            }
        }
        #endregion

        private bool TryHandleWithStringConcat(ExpressionSyntax node)
        {
            if (!_stringConcatAnalyzer.IsStringConcat(node))
                return false;

            var operands = _stringConcatAnalyzer.GetOperands(node);
            HandleStringConcat(node, _stringConcatAnalyzer.IsCallToStringConcat(operands), operands);
            return true;
        }
    }
}
