using System.ComponentModel.Composition;
using Microsoft.VisualStudio.Text;
using Microsoft.VisualStudio.Text.Editor;
using Microsoft.VisualStudio.Text.Operations;
using Microsoft.VisualStudio.Utilities;

namespace SolvaVex.DebuggerSharedPro.UI.CodeEditor
{
    /// <summary>
    /// Makes the text view of an embedded editor: a Visual Studio editor over a buffer of the editor's content type
    /// (so its completion source, intellisense controller and key processor apply), with its own undo history.
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class EditorTextViewFactory
    {
        private readonly ITextEditorFactoryService _textEditorFactory;
        private readonly ITextBufferFactoryService _textBufferFactory;
        private readonly IContentTypeRegistryService _contentTypeRegistry;
        private readonly ITextBufferUndoManagerProvider _undoManagerProvider;

        [ImportingConstructor]
        public EditorTextViewFactory(ITextEditorFactoryService textEditorFactory, ITextBufferFactoryService textBufferFactory,
            IContentTypeRegistryService contentTypeRegistry, ITextBufferUndoManagerProvider undoManagerProvider)
        {
            _textEditorFactory = textEditorFactory;
            _textBufferFactory = textBufferFactory;
            _contentTypeRegistry = contentTypeRegistry;
            _undoManagerProvider = undoManagerProvider;
        }

        public IWpfTextViewHost CreateEditorTextView(EditorContentType contentType, string text)
        {
            IContentType bufferContentType = _contentTypeRegistry.GetContentType(contentType.TypeName);
            ITextBuffer buffer = _textBufferFactory.CreateTextBuffer(text, bufferContentType);
            _undoManagerProvider.GetTextBufferUndoManager(buffer);

            ITextViewRoleSet roles = _textEditorFactory.CreateTextViewRoleSet(
                PredefinedTextViewRoles.Editable, PredefinedTextViewRoles.Interactive, PredefinedTextViewRoles.Document);
            IWpfTextView textView = _textEditorFactory.CreateTextView(buffer, roles);
            return _textEditorFactory.CreateTextViewHost(textView, false);
        }
    }
}
