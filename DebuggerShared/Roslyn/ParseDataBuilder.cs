using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;

namespace DebuggerShared.Roslyn
{
    public static class ParseDataBuilder
    {
        /// <returns>
        /// A position at which the names the debugger sees there are in scope: on a block's closing brace (where the debugger
        /// stops at a block's end) the position moves back to the block's last token, inside the block, where its locals are
        /// still in scope; any other position stays.
        /// </returns>
        public static int AugmentPositionOfClosedCurlyBrace(this int position, SyntaxTree syntaxTree)
        {
            SyntaxToken token = syntaxTree.GetRoot().FindToken(position);
            if (!token.IsKind(SyntaxKind.CloseBraceToken) || !(token.Parent is BlockSyntax))
            {
                return position;
            }

            SyntaxToken previous = token.GetPreviousToken();
            return previous.Parent != null && token.Parent.Span.Contains(previous.Span) ? previous.SpanStart : position;
        }
    }
}
