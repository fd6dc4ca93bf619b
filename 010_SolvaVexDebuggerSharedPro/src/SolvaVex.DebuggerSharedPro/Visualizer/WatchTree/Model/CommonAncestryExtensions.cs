using System.Collections.Generic;
using Microsoft.CodeAnalysis;

namespace SolvaVex.DebuggerSharedPro.Visualizer.WatchTree.Model
{
    /// <summary><see cref="CommonAncestry"/>'s answers, as the comparison candidate finder asks them of a set of types.</summary>
    public static class CommonAncestryExtensions
    {
        public static ITypeSymbol GetCommonBaseClass(this IEnumerable<ITypeSymbol> typesToCheck) => CommonAncestry.GetCommonBaseClass(typesToCheck);

        public static IEnumerable<INamedTypeSymbol> GetCommonInterfaces(this IEnumerable<ITypeSymbol> typesToCheck) => CommonAncestry.GetCommonInterfaces(typesToCheck);
    }
}
