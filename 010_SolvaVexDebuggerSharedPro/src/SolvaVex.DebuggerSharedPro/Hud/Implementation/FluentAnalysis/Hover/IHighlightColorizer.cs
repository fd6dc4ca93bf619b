/*
 * Highlights one given fluent part; ClearAnnotation removes what Highlight applied.
 */
using SolvaVex.DebuggerSharedPro.Hud.Implementation.FluentAnalysis.Model;

namespace SolvaVex.DebuggerSharedPro.Hud.Implementation.FluentAnalysis.Hover
{
    public interface IHighlightColorizer
    {
        void Highlight(FluentPart partToHighlight);
        void ClearAnnotation();
    }
}
