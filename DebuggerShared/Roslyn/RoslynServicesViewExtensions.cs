using DebuggerShared.Extension_Methods;
using Microsoft.CodeAnalysis;
using Microsoft.VisualStudio.TextManager.Interop;
using SolvaVex.Infrastructure.Common;

namespace DebuggerShared.Roslyn
{
    public static class RoslynServicesViewExtensions
    {
        /// <summary>The syntax tree of the document a code editor shows (the workspace's, which follows the editor's text); null without a file.</summary>
        public static SyntaxTree ParseCodeFromView(this IRoslynServices roslyn, IVsTextView view)
        {
            string path = view?.GetFullPath();
            return string.IsNullOrEmpty(path) ? null : roslyn.ParseCodeFromFile(path);
        }
    }
}
