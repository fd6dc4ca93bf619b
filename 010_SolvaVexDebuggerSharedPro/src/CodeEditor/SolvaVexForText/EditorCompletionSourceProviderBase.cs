/*
 * Base for providers that give the editor a completion source for a text buffer. Each call creates
 * a new EditorCompletionSource around the same strategy instance that was passed to the
 * constructor and is exposed through CompletionStrategy. The buffer argument itself is not used.
 */
using System;

using Microsoft.VisualStudio.Language.Intellisense;
using Microsoft.VisualStudio.Text;

using DebuggerShared.Services.ErrorNotification;

namespace SolvaVex.DebuggerSharedPro.UI.CodeEditor
{
    public abstract class EditorCompletionSourceProviderBase : ICompletionSourceProvider
    {
        private readonly DefaultEditorCompletionStrategy _completionStrategy;

        public DefaultEditorCompletionStrategy CompletionStrategy => _completionStrategy;

        protected EditorCompletionSourceProviderBase(DefaultEditorCompletionStrategy completionStrategy)
        {
            _completionStrategy = completionStrategy;
        }

        public ICompletionSource TryCreateCompletionSource(ITextBuffer textBuffer)
        {
            try
            {
                return new EditorCompletionSource(_completionStrategy);
            }
            catch (Exception ex)
            {
                // If construction fails, the error is logged without UI and null is returned,
                // meaning this buffer gets no source.
                ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI(ex.Message, ex);
            }

            return null;
        }
    }
}
