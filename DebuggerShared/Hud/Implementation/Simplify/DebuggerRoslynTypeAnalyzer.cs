using Microsoft.CodeAnalysis;
using SolvaVex.Infrastructure.DataValues;
using SolvaVex.Infrastructure.Roslyn.FindingTypes;
using SolvaVex.StatementVisualization;

namespace DebuggerShared.Hud.Implementation.Simplify
{
    /// <summary>The types of the debugger's values: the type names it gives, resolved in the code at the debugger's position.</summary>
    public class DebuggerRoslynTypeAnalyzer : IRoslynTypeAnalyzer
    {
        private readonly DebuggerTypeStringAnalyzer _typeStringAnalyzer;

        public DebuggerRoslynTypeAnalyzer(SemanticModel semanticModel, int debuggerPosition)
        {
            _typeStringAnalyzer = new DebuggerTypeStringAnalyzer(semanticModel, debuggerPosition);
        }

        public ITypeSymbol GetDeclaredType(IDataValue value)
        {
            return _typeStringAnalyzer.GetTypeInfo(value.DeclaredTypeReference).Symbol;
        }

        public ITypeSymbol GetConcreteType(IDataValue value)
        {
            return _typeStringAnalyzer.GetTypeInfo(value.ConcreteTypeReference).Symbol;
        }
    }
}
