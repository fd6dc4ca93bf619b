using DebuggerShared.Visualizer.ContextActions;
using Microsoft.VisualStudio.Text.Editor;
using Microsoft.VisualStudio.TextManager.Interop;

namespace DebuggerShared.QuickActions
{
    /// <summary>Finds the quick-actions glyph a code view's margin shows on a line.</summary>
    public interface IMarginItemFinder
    {
        ContextActionsViewModel GetMarginItemViewModel(IVsTextView activeCodeView, int caretLine);

        ContextActionsViewModel GetMarginItemViewModel(IWpfTextView activeWpfCodeView, int caretLine);
    }
}
