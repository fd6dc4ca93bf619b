using System.Linq;
using System.Text;
using Microsoft.CodeAnalysis;

namespace DebuggerShared.Roslyn
{
    public static class SyntaxTextExtensions
    {
        /// <summary>
        /// The node's code as an expression the debugger can take: on one line, its comments dropped and each run of
        /// whitespace between two tokens made one space. Null for no node.
        /// </summary>
        public static string AugmentToString(this SyntaxNode node)
        {
            if (node == null)
            {
                return null;
            }
            var text = new StringBuilder();
            SyntaxToken previous = default(SyntaxToken);
            foreach (SyntaxToken token in node.DescendantTokens())
            {
                if (text.Length > 0 && (previous.HasTrailingTrivia || token.HasLeadingTrivia))
                {
                    text.Append(' ');
                }
                text.Append(token.Text);
                previous = token;
            }
            return text.ToString();
        }

        /// <summary>The innermost node of type <typeparamref name="T"/> that holds the token, or null.</summary>
        public static T GetFirstAncestor<T>(this SyntaxToken token) where T : SyntaxNode
        {
            return token.Parent?.AncestorsAndSelf().OfType<T>().FirstOrDefault();
        }
    }
}
