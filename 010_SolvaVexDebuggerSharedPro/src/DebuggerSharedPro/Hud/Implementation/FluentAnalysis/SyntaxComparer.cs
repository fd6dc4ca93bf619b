namespace SolvaVex.DebuggerSharedPro.Hud.Implementation.FluentAnalysis
{
    using System.Collections.Generic;
    using Microsoft.CodeAnalysis;
    using Microsoft.CodeAnalysis.CSharp;

    /// <summary>
    /// SyntaxComparer.
    /// </summary>
    /// <seealso cref="IEqualityComparer&lt;Microsoft.CodeAnalysis.SyntaxNode&gt;" />
    internal class SyntaxComparer : IEqualityComparer<SyntaxNode>
    {
        /// <summary>
        /// Private so that Instance is the only comparer, shared by every caller.
        /// </summary>
        private SyntaxComparer()
        {
        }

        /// <summary>
        /// Gets the singleton instance.
        /// </summary>
        public static readonly SyntaxComparer Instance = new SyntaxComparer();

        /// <summary>
        /// Determines whether the specified objects are equal.
        /// </summary>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <returns>
        ///   <c>true</c> if the specified objects are equal; otherwise, <c>false</c>.
        /// </returns>
        public bool Equals(Microsoft.CodeAnalysis.SyntaxNode x, Microsoft.CodeAnalysis.SyntaxNode y)
        {
            return SyntaxFactory.AreEquivalent(x, y);
        }

        /// <summary>
        /// Returns a hash code for the specified object.
        /// </summary>
        /// <param name="obj"></param>
        /// <returns>
        /// A hash code for the specified object.
        /// </returns>
        public int GetHashCode(Microsoft.CodeAnalysis.SyntaxNode obj)
        {
            // Only the kinds of the node and its tokens are hashed, never token text or trivia.
            // Nodes that AreEquivalent calls equal therefore always hash alike. For example, "a +
            // 1" and "b + 2" collide, which only slows lookups.
            int hash = obj.RawKind;
            foreach (var token in obj.DescendantTokens())
            {
                // unchecked makes overflow wrap around instead of throwing when the build checks
                // arithmetic.
                hash = unchecked((hash * 31) + token.RawKind);
            }

            return hash;
        }
    }
}
