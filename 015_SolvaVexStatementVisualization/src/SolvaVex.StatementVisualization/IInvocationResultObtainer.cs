using Microsoft.CodeAnalysis;
using SolvaVex.Infrastructure.DataValues;

namespace SolvaVex.StatementVisualization
{
    /// <summary>
    /// Obtains the values that invocations (methods, properties, operators, conversions) returned in the debugged process
    /// </summary>
    public interface IInvocationResultObtainer
    {
        /// <summary>
        /// Gets the value returned by the invocation of <paramref name="symbol"/> at <paramref name="node"/>, or null when unknown
        /// </summary>
        IDataValue GetInvocationReturnValue(SemanticModel semanticModel, ISymbol symbol, SyntaxNode node);
    }
}
