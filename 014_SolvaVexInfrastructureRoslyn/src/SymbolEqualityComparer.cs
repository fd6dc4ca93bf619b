/*
 * Exposes a symbol comparer read by reflection from the static Instance field of a type looked up
 * by name in the assembly defining Workspace, caching it in a static field.
 */
using System.Collections.Generic;
using Microsoft.CodeAnalysis;
using System.Reflection;

namespace SolvaVex.Infrastructure.Roslyn
{
    public class SymbolEqualityComparer
    {
        static IEqualityComparer<ISymbol> _instance;

        public static IEqualityComparer<ISymbol> Comparer
        {
            get
            {
                // There is no lock, so concurrent first calls may each run the reflection lookup,
                // with the last write kept.
                if (_instance == null)
                {
                    _instance = (IEqualityComparer<ISymbol>)typeof(Microsoft.CodeAnalysis.Workspace).Assembly.GetType("Microsoft.CodeAnalysis.Shared.Utilities.SymbolEquivalenceComparer").GetField("Instance", BindingFlags.Public | BindingFlags.Static).GetValue(null);
                }

                return _instance;
            }
        }

    }
}
