using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using SolvaVex.Infrastructure.DataValues;

namespace SolvaVex.StatementVisualization
{
    /// <summary>
    /// Represents an expression with its associated value
    /// </summary>
    public class ExpressionWithValue
    {
        /// <summary>
        /// Expression of the debugged value
        /// </summary>
        public SyntaxNode Expression { get; private set; }

        /// <summary>
        /// Value of the debugged code
        /// </summary>
        public IDataValue Value { get; private set; }

        /// <summary>
        /// Whether this expression represents something worth showing data-graphically over.
        /// </summary>
        public bool? IsWorthShowingDataOver { get; set; }

        public ExpressionWithValue(SyntaxNode expression, IDataValue value)
        {
            Expression = expression;
            Value = value;
        }

        /// <summary>
        /// Builds a detached identifier node. It can match others only by text, as in
        /// GetPreExecutionValue, never by reference. The value may be null.
        /// </summary>
        public static ExpressionWithValue Create(string identifier, IDataValue value = null)
        {
            return new ExpressionWithValue(SyntaxFactory.IdentifierName(identifier), value);
        }

        /// <summary>
        /// Enables positional deconstruction, as in var (expression, value) = item.
        /// </summary>
        public void Deconstruct(out SyntaxNode expression, out IDataValue value)
        {
            expression = Expression;
            value = Value;
        }
    }
}
