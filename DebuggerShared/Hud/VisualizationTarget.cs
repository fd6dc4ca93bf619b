using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.Text;

namespace DebuggerShared.Hud
{
    /// <summary>A syntax node or token that a HUD visualization is drawn for, and the span it is drawn at.</summary>
    public class VisualizationTarget
    {
        public VisualizationTarget(SyntaxNodeOrToken syntaxNodeOrToken, TextSpan span)
        {
            SyntaxNodeOrToken = syntaxNodeOrToken;
            Span = span;
        }

        /// <summary>A target drawn at the node's or token's own span.</summary>
        public VisualizationTarget(SyntaxNodeOrToken syntaxNodeOrToken)
            : this(syntaxNodeOrToken, syntaxNodeOrToken.Span)
        {
        }

        public SyntaxNodeOrToken SyntaxNodeOrToken { get; }

        public TextSpan Span { get; }

        /// <summary>The span, under the name the Share state extractor reads it by.</summary>
        public TextSpan TextSpan => Span;

        public override bool Equals(object obj)
        {
            var other = obj as VisualizationTarget;
            return other != null && other.SyntaxNodeOrToken.Equals(SyntaxNodeOrToken) && other.Span == Span;
        }

        public override int GetHashCode()
        {
            return SyntaxNodeOrToken.GetHashCode() * 31 + Span.GetHashCode();
        }
    }
}
