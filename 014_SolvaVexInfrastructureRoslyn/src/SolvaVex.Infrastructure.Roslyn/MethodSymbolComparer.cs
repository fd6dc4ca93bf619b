/*
 * Two method symbols are equal when their display strings match, after any reduced extension
 * method is mapped back through ReducedFrom to its unreduced form, so `x.M()` and `C.M(x)` compare
 * equal; GetHashCode maps the same way, so equal symbols hash alike.
 */
using System.Collections.Generic;
using Microsoft.CodeAnalysis;

namespace SolvaVex.Infrastructure.Roslyn
{
    public class MethodSymbolComparer : IEqualityComparer<IMethodSymbol>
    {
        public bool Equals(IMethodSymbol x, IMethodSymbol y)
        {
            x = x.ReducedFrom ?? x;
            y = y.ReducedFrom ?? y;
            return x.ToDisplayString() == y.ToDisplayString();
        }

        public int GetHashCode(IMethodSymbol obj)
        {
            obj = obj.ReducedFrom ?? obj;
            return obj.ToDisplayString().GetHashCode();
        }
    }
}
