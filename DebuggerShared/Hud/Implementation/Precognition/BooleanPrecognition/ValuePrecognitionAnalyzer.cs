using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using SolvaVex.Infrastructure.DataValues;
using SolvaVex.StatementVisualization;

namespace DebuggerShared.Hud.Implementation.Precognition.BooleanPrecognition
{
    /// <summary>
    /// Finds, among the values of a statement's parts, the parts of its conditions (comparisons, the operands and results
    /// of <c>&amp;&amp;</c>, <c>||</c> and <c>!</c>, the conditions of <c>if</c>, loops and <c>?:</c>) and whether each was true.
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class ValuePrecognitionAnalyzer
    {
        private static readonly SyntaxKind[] ConditionKinds =
        {
            SyntaxKind.LogicalAndExpression, SyntaxKind.LogicalOrExpression, SyntaxKind.LogicalNotExpression,
            SyntaxKind.EqualsExpression, SyntaxKind.NotEqualsExpression, SyntaxKind.LessThanExpression,
            SyntaxKind.LessThanOrEqualExpression, SyntaxKind.GreaterThanExpression, SyntaxKind.GreaterThanOrEqualExpression
        };

        private static readonly SyntaxKind[] LogicalOperatorKinds =
        {
            SyntaxKind.LogicalAndExpression, SyntaxKind.LogicalOrExpression, SyntaxKind.LogicalNotExpression
        };

        public IReadOnlyList<BooleanVertex> GetBooleanVertices(IEnumerable<ExpressionWithValue> values)
        {
            return values.Where(v => IsPartOfCondition(v.Expression))
                .Select(v => new { v.Expression, Value = AsBoolean(v.Value) })
                .Where(v => v.Value.HasValue)
                .Select(v => new BooleanVertex(v.Expression, v.Value.Value))
                .ToList();
        }

        private static bool? AsBoolean(IDataValue value)
        {
            return value != null && value.IsPrimitive ? value.PrimitiveValue as bool? : null;
        }

        private static bool IsPartOfCondition(SyntaxNode node)
        {
            SyntaxNode parent = node.Parent is ParenthesizedExpressionSyntax ? node.Parent.Parent : node.Parent;
            return ConditionKinds.Any(node.IsKind) || parent != null && LogicalOperatorKinds.Any(parent.IsKind)
                   || (parent as IfStatementSyntax)?.Condition == node || (parent as WhileStatementSyntax)?.Condition == node
                   || (parent as DoStatementSyntax)?.Condition == node || (parent as ForStatementSyntax)?.Condition == node
                   || (parent as ConditionalExpressionSyntax)?.Condition == node;
        }
    }
}
