/*
 * Supplies completion sets to an editor completion session: it asks the shared strategy for one
 * set per session and adds that set to the session's list. Any exception from that calculation is
 * logged without showing the error UI, so the session simply gets no set from this source.
 */
using System;
using System.Collections.Generic;

using Microsoft.VisualStudio.Language.Intellisense;

using DebuggerShared.Services.ErrorNotification;

namespace SolvaVex.DebuggerSharedPro.UI.CodeEditor
{
    public class EditorCompletionSource : ICompletionSource
    {
        private readonly DefaultEditorCompletionStrategy _completionStrategy;

        public EditorCompletionSource(DefaultEditorCompletionStrategy completionStrategy)
        {
            _completionStrategy = completionStrategy;
        }

        /// <summary>
        /// The strategy is handed in from outside and is not disposed here.
        /// </summary>
        public void Dispose()
        {
        }

        public void AugmentCompletionSession(ICompletionSession session, IList<CompletionSet> completionSets)
        {
            try
            {
                var completionSet = _completionStrategy.CalculateCompletionItems(session);
                
                completionSets.Add(completionSet);
            }
            catch (Exception ex)
            {
                ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI(ex.Message, ex);
            }
        }
    }
}
