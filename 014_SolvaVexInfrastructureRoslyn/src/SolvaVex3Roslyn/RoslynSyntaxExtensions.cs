/*
 * Syntax-tree helpers: locating the node that covers a span or position, testing a node's kind
 * against a list, finding the outermost conditional access around a node, and converting 1-based
 * line and column values to a character offset.
 */
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using Microsoft.CodeAnalysis.Text;
using System;
using System.Collections.Generic;
using System.Linq;
namespace SolvaVex.Infrastructure.Roslyn
{
    public static partial class RoslynSyntaxExtensions
    {
        /// <summary>
        /// Returns false when the span lies outside the node's full span; otherwise it climbs from
        /// the token at span.Start to the first ancestor whose Span, which excludes trivia,
        /// contains the span, and it still returns true if no ancestor does.
        /// </summary>
        public static bool TryFindNode(this SyntaxNode node, TextSpan span, out SyntaxNode foundedNode, bool findInsideTrivia = false)
        {
            if (!node.FullSpan.Contains(span))
            {
                foundedNode = null;
                return false;
            }
            foundedNode = node.FindToken(span.Start, findInsideTrivia).Parent.FirstAncestorOrSelf<SyntaxNode>(
                a => a.Span.Contains(span));
            return true;
        }

        public static bool IsKindOf(this SyntaxNode node, params SyntaxKind[] kinds)
        {
            // The cast selects the IEnumerable overload instead of calling this params overload
            // again.
            return IsKindOf(node, (IEnumerable<SyntaxKind>)kinds);
        }

        public static ConditionalAccessExpressionSyntax AugmentConditional(this SyntaxNode node)
        {
            // Element-access nodes at the bottom are skipped, and then the unbroken run of
            // conditional-access ancestors is taken; its last entry is the outermost, e.g. the
            // whole of `a?.b?.c`. The result is null when the first node kept is not a conditional
            // access.
            return
                node.AncestorsAndSelf()
                    .SkipWhile(n => n.IsKindOf(SyntaxKind.ElementAccessExpression))
                    .TakeWhile(n => n.IsKind(SyntaxKind.ConditionalAccessExpression))
                    .Cast<ConditionalAccessExpressionSyntax>().LastOrDefault();
        }

        public static int GetRoslynPosition(this SyntaxTree syntaxTree, int line, int column)
        {
            if (syntaxTree == null)
                throw new ArgumentNullException("syntaxTree");
            if (line == 0)
                return 0;
            var textLine = syntaxTree.GetText().Lines[line - 1];
            return textLine.Start + column - 1;
        }

        public static SyntaxNode FindNode(this SyntaxNode node, int position, bool findInsideTrivia = false, bool getInnerMostNodeForTie = false)
        {
            // The position is wrapped in a zero-length span for Roslyn's own FindNode.
            return node.FindNode(new TextSpan(position, 0), findInsideTrivia, getInnerMostNodeForTie);
        }
    }
}
