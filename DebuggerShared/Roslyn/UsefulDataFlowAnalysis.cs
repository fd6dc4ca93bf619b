using System.Collections.Generic;
using System.Collections.Immutable;
using Microsoft.CodeAnalysis;

namespace DebuggerShared.Roslyn
{
    /// <summary>
    /// The data flow of an executable context as the code at a position in it sees it (see
    /// <see cref="Node.GetDataFlowInCodeContextUpToPosition"/>): the variables the context declares before the position,
    /// the variables that flow into the context from outside it (for a lambda: the outer variables it captures), and the
    /// variables captured inside the context (<c>this</c> among them when a lambda uses the instance).
    /// </summary>
    public class UsefulDataFlowAnalysis
    {
        public static readonly UsefulDataFlowAnalysis Empty =
            new UsefulDataFlowAnalysis(ImmutableArray<ISymbol>.Empty, ImmutableArray<ISymbol>.Empty, ImmutableArray<ISymbol>.Empty);

        public UsefulDataFlowAnalysis(IEnumerable<ISymbol> variablesDeclared, IEnumerable<ISymbol> dataFlowsIn, IEnumerable<ISymbol> captured)
        {
            VariablesDeclared = variablesDeclared.ToImmutableArray();
            DataFlowsIn = dataFlowsIn.ToImmutableArray();
            Captured = captured.ToImmutableArray();
        }

        public ImmutableArray<ISymbol> VariablesDeclared { get; }

        public ImmutableArray<ISymbol> DataFlowsIn { get; }

        public ImmutableArray<ISymbol> Captured { get; }
    }
}
