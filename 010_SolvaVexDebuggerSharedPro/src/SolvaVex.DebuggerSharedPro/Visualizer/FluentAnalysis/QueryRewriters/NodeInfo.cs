/*
 * Holds one syntax node together with an optional keyword token, an optional member token, a text
 * span and a visibility flag. The convenience constructors funnel into the full constructor, which
 * sets ShowIt to true unless told otherwise. Those that take no span copy node.Span, so they need
 * a non-null node. Node and Span can be reset later, which is how a mapping is redirected to
 * original nodes while the other values are kept.
 */
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using Microsoft.CodeAnalysis.Text;

namespace SolvaVex.DebuggerSharedPro.Visualizer.FluentAnalysis.QueryRewriters
{
    public class NodeInfo
    {
        public const string NodeInfoUniqueAnnotationKind = "NodeInfoUniqueAnnotationKind";
        public SyntaxToken? Keyword { get; }
        public SyntaxToken? MemberToEvaluate { get; }
        public SyntaxNode Node { get; private set; }
        public bool ShowIt { get; }
        public TextSpan Span { get; private set; }

        /// <summary>
        /// Resolves to the keyword/node/member overload, since null cannot become a TextSpan, so
        /// Span becomes node.Span.
        /// </summary>
        public NodeInfo(SyntaxNode node) : this(null, node, null)
        {
        }

        public NodeInfo(SyntaxNode node, SyntaxToken? memberToEvaluate) : this(null, node, memberToEvaluate)
        {
        }

        public NodeInfo(SyntaxToken? keyword, SyntaxNode node) : this(keyword, node, null, node.Span)
        {

        }

        public NodeInfo(SyntaxToken? keyword, SyntaxNode node, SyntaxToken? memberToEvaluate) : this(keyword, node, memberToEvaluate, node.Span)
        {
        }

        public NodeInfo(SyntaxToken? keyword, SyntaxNode node, TextSpan span) : this(keyword, node, null, span)
        {
        }

        /// <summary>
        /// Copies all five values, ShowIt included, so a copy of a hidden entry stays hidden.
        /// </summary>
        public NodeInfo(NodeInfo nodeInfo) : this(nodeInfo.Keyword, nodeInfo.Node, nodeInfo.MemberToEvaluate, nodeInfo.Span, nodeInfo.ShowIt)
        {
        }

        public NodeInfo(SyntaxToken? keyword, SyntaxNode node, SyntaxToken? memberToEvaluate, TextSpan span, bool showIt = true)
        {
            Keyword = keyword;
            Node = node;
            MemberToEvaluate = memberToEvaluate;
            Span = span;
            ShowIt = showIt;
        }

        /// <summary>
        /// Leaves Node null, both tokens null and Span at its default empty span, so only ShowIt
        /// carries meaning.
        /// </summary>
        public NodeInfo(bool showIt)
        {
            ShowIt = showIt;
        }

        public void ResetNode(SyntaxNode node)
        {
            this.Node = node;
        }

        public void ResetSpan(TextSpan span)
        {
            this.Span = span;
        }
    }

}
