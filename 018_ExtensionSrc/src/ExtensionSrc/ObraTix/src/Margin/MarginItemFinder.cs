/*
 * Finds the context-actions view model shown in the quick-action margin at a given line of an
 * editor view, using the controller stored on that view. Returns null when the view has no
 * controller or when the item at that line is not a ContextActionsViewModel.
 */
using System.ComponentModel.Composition;
using DebuggerShared.Extension_Methods.IVsTextViewEx;
using DebuggerShared.QuickActions;
using DebuggerShared.Visualizer.ContextActions;
using Microsoft.VisualStudio.Text.Editor;
using Microsoft.VisualStudio.TextManager.Interop;

namespace Visualizer2010.Margin
{
    [Export(typeof(IMarginItemFinder))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class MarginItemFinder : IMarginItemFinder
    {
        public ContextActionsViewModel GetMarginItemViewModel(IVsTextView activeCodeView, int caretLine)
        {
            // This overload first converts to the WPF host's text view, because controllers are
            // stored in that view's properties.
            var controller = QuickActionMarginProvider.GetController(activeCodeView.GetTextViewHost().TextView);

            if (controller == null)
                return null;

            return controller.GetMarginItemAtLine(caretLine) as ContextActionsViewModel;
        }

        public ContextActionsViewModel GetMarginItemViewModel(IWpfTextView activeWpfCodeView, int caretLine)
        {
            var controller = QuickActionMarginProvider.GetController(activeWpfCodeView);

            if (controller == null)
                return null;

            return controller.GetMarginItemAtLine(caretLine) as ContextActionsViewModel;
        }
    }
}
