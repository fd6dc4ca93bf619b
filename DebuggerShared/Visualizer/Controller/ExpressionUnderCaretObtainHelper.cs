using DebuggerShared.Extension_Methods;
using DebuggerShared.Roslyn;
using DebuggerShared.Services;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.TextManager.Interop;
using SolvaVex.Infrastructure.Common;
using SolvaVex.Infrastructure.Roslyn;

namespace DebuggerShared.Visualizer.Controller
{
    /// <summary>The code that the caret, or the selection, of a code editor stands on.</summary>
    public static class ExpressionUnderCaretObtainHelper
    {
        /// <summary>
        /// The text of the expression under the caret, on one line; where the caret is on no expression, the name it is
        /// on (a declared variable or parameter); otherwise null.
        /// </summary>
        public static string GetExpressionText(SyntaxTree tree, int position, ExpressionSyntax expressionUnderCaret)
        {
            if (expressionUnderCaret != null)
            {
                return CodeFormattingHelper.GetWhitespaceNormalizedCode(expressionUnderCaret.ToString());
            }

            var token = tree.GetRoot().FindToken(position);
            return token.IsKind(SyntaxKind.IdentifierToken) ? token.ValueText : null;
        }

        /// <summary>The editor's selected text; null or empty without a selection.</summary>
        public static string GetSelection(IVsTextView view)
        {
            return view != null && view.GetSelectedText(out string text) == VSConstants.S_OK ? text : null;
        }

        /// <summary>The active code editor's selection, else the expression (or name) under its caret; null without either.</summary>
        public static string GetTextUnderCaret(IRoslynServices roslyn)
        {
            var view = global::DebuggerShared.Services.VisualStudioServices.VsTextManager?.GetActiveCodeView();
            if (view == null)
            {
                return null;
            }
            var selection = GetSelection(view);
            if (!string.IsNullOrEmpty(selection))
            {
                return selection;
            }
            var tree = roslyn.ParseCodeFromView(view);
            if (tree == null || view.GetCaretPos(out int line, out int column) != VSConstants.S_OK)
            {
                return null;
            }
            var position = tree.GetText().Lines.GetPosition(new Microsoft.CodeAnalysis.Text.LinePosition(line, column));
            return GetExpressionText(tree, position, CompleteExpressionFinder.GetCompleteExpressionAt(tree, position));
        }
    }
}
