/*
 * Compares Roslyn syntax tokens by ValueText alone, so two occurrences of the same range variable
 * name are equal wherever they appear.
 */
using System.Collections.Generic;
using Microsoft.CodeAnalysis;

namespace SolvaVex.DebuggerSharedPro.Visualizer.FluentAnalysis.QueryRewriters
{
    internal class RangeVariablesComparer : IEqualityComparer<SyntaxToken>
    {
        public bool Equals(SyntaxToken x, SyntaxToken y)
        {
            return x.ValueText == y.ValueText;

        }

        public int GetHashCode(SyntaxToken obj)
        {
            return obj.ValueText.GetHashCode();
        }
    }
}
