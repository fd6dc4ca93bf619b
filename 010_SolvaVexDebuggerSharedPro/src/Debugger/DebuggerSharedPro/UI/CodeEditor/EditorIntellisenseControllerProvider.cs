/*
 * Creates the completion controller for text views whose buffer content type name matches the one
 * a subclass supplies. It passes the controller the MEF-imported broker and event aggregator along
 * with the subclass's strategy.
 */
namespace SolvaVex.DebuggerSharedPro.UI.CodeEditor
{
    using global::DebuggerShared.Extension_Methods;
    using global::DebuggerShared.Services.ErrorNotification;
    using Microsoft.VisualStudio.Language.Intellisense;
    using Microsoft.VisualStudio.Text;
    using Microsoft.VisualStudio.Text.Editor;
    using System;
    using System.Collections.Generic;

    public abstract class EditorIntellisenseControllerProviderBase : IIntellisenseControllerProvider
    {
        /// <summary>
        /// MEF sets these properties after construction, so they are available in
        /// TryCreateIntellisenseController but not in the constructor.
        /// </summary>
        [System.ComponentModel.Composition.Import]
        protected ICompletionBroker CompletionBroker { get; set; }

        [System.ComponentModel.Composition.Import]
        protected EditorEventAggregator EventAggregator { get; set; }

        private readonly DefaultEditorIntellisenseControllerStrategy _intellisenseControllerStrategy;
        private readonly EditorContentType _contentType;

        protected EditorIntellisenseControllerProviderBase(
            DefaultEditorIntellisenseControllerStrategy intellisenseControllerStrategy, EditorContentType contentType)
        {
            _intellisenseControllerStrategy = intellisenseControllerStrategy;
            _contentType = contentType;
        }

        /// <summary>
        /// Views of any other content type get null. A non-WPF view fails the cast, and that or any
        /// construction error is logged as critical and also answered with null instead of an
        /// exception.
        /// </summary>
        public IIntellisenseController TryCreateIntellisenseController(Microsoft.VisualStudio.Text.Editor.ITextView textView, IList<ITextBuffer> subjectBuffers)
        {
            try
            {
                if (textView.TextBuffer.ContentType.TypeName != _contentType.TypeName)
                {
                    return null;
                }
                return new EditorIntellisenseController((IWpfTextView)textView, subjectBuffers, CompletionBroker, _contentType, EventAggregator, _intellisenseControllerStrategy);
            }
            catch (Exception exception)
            {
                ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI(exception.Message, exception, WarnOrErrorLevel.Critical);
                return null;
            }
        }
    }
}
