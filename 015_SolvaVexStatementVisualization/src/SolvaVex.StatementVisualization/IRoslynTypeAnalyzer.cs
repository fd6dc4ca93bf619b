using Microsoft.CodeAnalysis;
using SolvaVex.Infrastructure.DataValues;

namespace SolvaVex.StatementVisualization
{
    /// <summary>
    /// Resolves the Roslyn type symbols of debugger values
    /// </summary>
    public interface IRoslynTypeAnalyzer
    {
        /// <summary>
        /// Gets the declared (static) type of a value
        /// </summary>
        ITypeSymbol GetDeclaredType(IDataValue value);

        /// <summary>
        /// Gets the concrete (runtime) type of a value
        /// </summary>
        ITypeSymbol GetConcreteType(IDataValue value);
    }
}
