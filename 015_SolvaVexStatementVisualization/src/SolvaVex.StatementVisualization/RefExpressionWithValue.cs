/*
 * An expression and its value paired with a second value, NewValue, carried alongside the base
 * Value.
 */
using SolvaVex.Infrastructure.DataValues;
using Microsoft.CodeAnalysis;

namespace SolvaVex.StatementVisualization
{
    public class RefExpressionWithValue : ExpressionWithValue
    {
        public IDataValue NewValue { get; }

        public RefExpressionWithValue(SyntaxNode expression, IDataValue value, IDataValue newValue) : base(expression, value)
        {
            this.NewValue = newValue;
        }
    }
}
