/*
 * Base for editor events; EditorEventAggregator uses the carried text view to route each event to
 * that view's stream.
 */
using Microsoft.VisualStudio.Text.Editor;

namespace SolvaVex.DebuggerSharedPro.UI.CodeEditor
{
    public abstract class EditorEventBase
    {
        private readonly ITextView _relatedTextView;
        protected EditorEventBase(ITextView relatedTextView)
        {
            _relatedTextView = relatedTextView;
        }

        public ITextView RelatedTextView => _relatedTextView;
    }
}
