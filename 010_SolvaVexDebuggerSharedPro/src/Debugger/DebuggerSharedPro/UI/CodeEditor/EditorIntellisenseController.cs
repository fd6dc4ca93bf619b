/*
 * Turns the key events of one WPF text view into completion-session actions. Four key streams (key
 * down, key up and their preview forms) are each paired with the latest session state and then
 * merged. Handlers on these streams trigger, commit, dismiss, filter or move the selection of a
 * completion session. The injected strategy decides which keys count and whether the key is
 * consumed. The current session passes through a subject that starts at the empty session, so
 * handlers learn whether a session is active from the event data rather than from a field, and the
 * nested wrapper reports commits or dismissals made outside it back to the controller.
 */
namespace SolvaVex.DebuggerSharedPro.UI.CodeEditor
{
    using System;
    using System.Linq;
    using System.Reactive.Linq;
    using System.Reactive.Subjects;
    using System.Windows.Input;
    using global::DebuggerShared.Services.ErrorNotification;
    using Microsoft.VisualStudio.Language.Intellisense;
    using Microsoft.VisualStudio.Text;
    using Microsoft.VisualStudio.Text.Editor;

    public class EditorIntellisenseController : IIntellisenseController
    {
        private readonly IWpfTextView _editorTextView;
        private readonly System.Collections.Generic.IList<Microsoft.VisualStudio.Text.ITextBuffer> _subjectBuffers;
        private readonly ICompletionBroker _completionBroker;
        private readonly EditorContentType _contentType;
        private readonly EditorEventAggregator _eventAggregator;
        private readonly DefaultEditorIntellisenseControllerStrategy _intellisenseControllerStrategy;
        /// <summary>
        /// Carries the current session. Its first value comes from the reset at the end of the
        /// constructor, and each later value replaces the session that key events are paired with.
        /// </summary>
        private readonly Subject<CompletionSession> _activeCompletionSessionSubject = new Subject<CompletionSession>();
        private readonly IDisposable _subscriptions;

        public EditorIntellisenseController
            (
            IWpfTextView editorTextView,
            System.Collections.Generic.IList<Microsoft.VisualStudio.Text.ITextBuffer> subjectBuffers,
            ICompletionBroker completionBroker,
            EditorContentType contentType,
            EditorEventAggregator eventAggregator,
            DefaultEditorIntellisenseControllerStrategy intellisenseControllerStrategy
            )
        {
            _editorTextView = editorTextView;
            _subjectBuffers = subjectBuffers;
            _completionBroker = completionBroker;
            _contentType = contentType;
            _eventAggregator = eventAggregator;
            _intellisenseControllerStrategy = intellisenseControllerStrategy;

            // DistinctUntilChanged lets a new session value through only when IsActive differs
            // from the previous one, as read at the moment the value is pushed. CombineLatest
            // emits nothing until the subject has produced a value, and after that it re-emits the
            // most recent key event each time that filtered value changes. Publish lets the
            // handlers below and the merged stream share one subscription to the source.
            var rawKeyDownEvents = EventAggregator.GetEvent<EditorKeyDownEvent>(_editorTextView).AsWeakEventStreamFor(this)
                .CombineLatest(_activeCompletionSessionSubject.DistinctUntilChanged(session => session.IsActive),
                    (eventData, session) => new IntellisenseSessionEventData(eventData, session.IsActive, IntellisenseSessionEventData.Kind.KeyDown)
                        .AddInstance(session)).Publish();

            var rawKeyUpEvents = EventAggregator.GetEvent<EditorKeyUpEvent>(_editorTextView).AsWeakEventStreamFor(this)
                .CombineLatest(_activeCompletionSessionSubject.DistinctUntilChanged(session => session.IsActive),
                    (eventData, session) => new IntellisenseSessionEventData(eventData, session.IsActive, IntellisenseSessionEventData.Kind.KeyUp)
                        .AddInstance(session)).Publish();

            var rawPreviewKeyDownEvents = EventAggregator.GetEvent<EditorPreviewKeyDownEvent>(_editorTextView).AsWeakEventStreamFor(this)
                .CombineLatest(_activeCompletionSessionSubject.DistinctUntilChanged(session => session.IsActive),
                    (eventData, session) => new IntellisenseSessionEventData(eventData, session.IsActive, IntellisenseSessionEventData.Kind.PreviewKeyDown)
                        .AddInstance(session)).Publish();

            var rawPreviewKeyUpEvents = EventAggregator.GetEvent<EditorPreviewKeyUpEvent>(_editorTextView).AsWeakEventStreamFor(this)
                .CombineLatest(_activeCompletionSessionSubject.DistinctUntilChanged(session => session.IsActive),
                    (eventData, session) => new IntellisenseSessionEventData(eventData, session.IsActive, IntellisenseSessionEventData.Kind.PreviewKeyUp)
                        .AddInstance(session)).Publish();

            // The trigger, commit and dismissal handlers use this merged stream, so a key event
            // from any of the four sources can start, commit or end a session.
            var unifiedEventStream = rawKeyDownEvents.Merge(rawKeyUpEvents).Merge(rawPreviewKeyUpEvents).Merge(rawPreviewKeyDownEvents).Publish();

            // Connecting before any subscriber is attached loses nothing. No session value has
            // been pushed yet, so CombineLatest cannot emit until the constructor's final reset.
            rawKeyDownEvents.Connect();
            rawKeyUpEvents.Connect();
            rawPreviewKeyDownEvents.Connect();
            rawPreviewKeyUpEvents.Connect();
            unifiedEventStream.Connect();

            // Subscribers on a published stream are notified in the order they were added. A
            // trigger that sets Handled therefore keeps the commit and dismissal handlers from
            // acting on the same event, and the final publish to the aggregator sees the Handled
            // value left by these handlers. While a session is active, any other key-up filters
            // the list, Up and Down key-downs move the selection one row, and Ctrl sets the popup
            // to 0.3 opacity on press and back to 1 on release.
            _subscriptions = new[]
            {
                unifiedEventStream.Where(eventData => !eventData.Handled).Where(IsCodeCompletionTrigger).SubscribeWithHandling(TriggerCodeCompletion),
                unifiedEventStream.Where(eventData => !eventData.Handled).Where(IsCodeCompletionCommit).Subscribe(CommitCodeCompletion),
                unifiedEventStream.Where(eventData => !eventData.Handled).Where(IsCodeCompletionDismissal).Subscribe(DismissCodeCompletion),
                rawKeyUpEvents.Where(eventData => eventData.HasActiveCompletionSession && !IsCodeCompletionDismissal(eventData) && !IsCodeCompletionCommit(eventData) && eventData.Key != Key.Down && eventData.Key != Key.Up)
                    .SubscribeWithHandling(eventData => eventData.GetInstance<CompletionSession>().Filter()),
                rawKeyDownEvents.Where(eventData => eventData.HasActiveCompletionSession && eventData.Key == Key.Down)
                    .SubscribeWithHandling(eventData => eventData.GetInstance<CompletionSession>().MoveCompletionSelection(1)),
                rawKeyDownEvents.Where(eventData => eventData.HasActiveCompletionSession && eventData.Key == Key.Up)
                    .SubscribeWithHandling(eventData => eventData.GetInstance<CompletionSession>().MoveCompletionSelection(-1)),
                rawPreviewKeyUpEvents.Where(eventData => eventData.HasActiveCompletionSession
                && (eventData.Key == Key.LeftCtrl || eventData.Key == Key.RightCtrl)).Subscribe(eventData => eventData.GetInstance<CompletionSession>().MakeIntellisensePopupOpaque()),
                rawPreviewKeyDownEvents.Where(eventData => eventData.HasActiveCompletionSession
                && (eventData.Key == Key.LeftCtrl || eventData.Key == Key.RightCtrl)).Subscribe(eventData => eventData.GetInstance<CompletionSession>().MakeIntellisensePopupSemiTransparent()),

                _activeCompletionSessionSubject.Subscribe(session => _editorTextView.Properties[Editor.IsCompletionSessionActivePropertyName] = session.IsActive),
                unifiedEventStream.Subscribe(eventAggregator.Publish),
            }.Combine();

            // Before this push CombineLatest has no session value and forwards no key events. The
            // push also makes the view-property subscription write false.
            ResetCompletionSessionStateToDefault();
        }

        /// <summary>
        /// Marks that no session is active. It is called after commit and dismissal, and from the
        /// wrapper's Committed and Dismissed handlers when a session ends outside the wrapper's own
        /// calls.
        /// </summary>
        private void ResetCompletionSessionStateToDefault()
        {
            _activeCompletionSessionSubject.OnNext(CompletionSession.Empty);
        }

        private bool IsCodeCompletionTrigger(IntellisenseSessionEventData eventData)
        {
            // HasActiveCompletionSession reflects the session that was paired when the event was
            // combined, so a trigger fires only when that session was inactive.
            return !eventData.HasActiveCompletionSession && _intellisenseControllerStrategy.ShouldTriggerCompletion(eventData, _editorTextView);
        }

        private void TriggerCodeCompletion(IntellisenseSessionEventData eventData)
        {
            // Ends whatever session the event was paired with, which does nothing for the empty
            // session because its IsActive is false. Handled is taken from the strategy before the
            // new session starts. Start may return the empty session if the broker dismissed the
            // session at once or a single match was committed immediately.
            eventData.GetInstance<CompletionSession>().Dismiss();

            eventData.Handled = _intellisenseControllerStrategy.IsCompletionTriggerHandled(eventData);
            var completionSession = CompletionSession.Start(this, eventData);
            _activeCompletionSessionSubject.OnNext(completionSession);
        }

        private bool IsCodeCompletionCommit(IntellisenseSessionEventData eventData)
        {
            // Besides requiring an active session and the strategy's consent, this skips an event
            // that compares equal to the session's TriggerData. Pushing a new session makes
            // CombineLatest pair the last key event with it again.
            return eventData.HasActiveCompletionSession
                && eventData.GetInstance<CompletionSession>().TriggerData != eventData
                && _intellisenseControllerStrategy.ShouldCommitCompletion(eventData, _editorTextView);
        }

        private void CommitCodeCompletion(IntellisenseSessionEventData eventData)
        {
            // Commit runs under the wrapper's flag, so its Committed handler does not reset the
            // state. The reset happens here instead, after Handled is taken from the strategy.
            eventData.GetInstance<CompletionSession>().Commit();

            eventData.Handled = _intellisenseControllerStrategy.IsCompletionCommitHandled(eventData);
            ResetCompletionSessionStateToDefault();
        }

        private bool IsCodeCompletionDismissal(IntellisenseSessionEventData eventData)
        {
            return eventData.HasActiveCompletionSession
                && eventData.GetInstance<CompletionSession>().TriggerData != eventData
                && _intellisenseControllerStrategy.ShouldDismissCompletion(eventData, _editorTextView);
        }

        private void DismissCodeCompletion(IntellisenseSessionEventData eventData)
        {
            // Follows the same order as a commit: end the session, record Handled, then push the
            // empty session.
            eventData.GetInstance<CompletionSession>().Dismiss();
            eventData.Handled = _intellisenseControllerStrategy.IsCompletionDismissalHandled(eventData);
            ResetCompletionSessionStateToDefault();
        }

        protected EditorEventAggregator EventAggregator => _eventAggregator;

        public void Detach(Microsoft.VisualStudio.Text.Editor.ITextView textView)
        {
            try
            {
                // Only the view given to the constructor can be detached. A different view raises
                // an exception that the catch logs as critical and does not rethrow, which leaves
                // the subscriptions live.
                if (textView != _editorTextView)
                    throw new ArgumentException("Not attached to the specified editorTextView.", nameof(textView));
                _subscriptions.Dispose();
            }
            catch (Exception exception)
            {
                ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI(exception.Message, exception, WarnOrErrorLevel.Critical);
            }
        }

        /// <summary>
        /// The subject buffers are stored, but connecting or disconnecting one does nothing here.
        /// Subclasses may override these methods.
        /// </summary>
        public virtual void ConnectSubjectBuffer(Microsoft.VisualStudio.Text.ITextBuffer subjectBuffer)
        {
        }

        public virtual void DisconnectSubjectBuffer(Microsoft.VisualStudio.Text.ITextBuffer subjectBuffer)
        {
        }

        /// <summary>
        /// Wraps one broker session and the completion set that matches the controller's content
        /// type. The empty instance holds no session, so every operation on it does nothing.
        /// </summary>
        private class CompletionSession
        {
            private readonly EditorIntellisenseController _owner;
            private readonly ICompletionSession _completionSession;
            private readonly EditorCompletionSet _completionSet;
            private readonly IntellisenseSessionEventData _triggerData;
            private static readonly CompletionSession _emptyInstance = new CompletionSession();

            /// <summary>
            /// Set while this wrapper commits or dismisses its own session, so the session's event
            /// handlers can tell those calls apart from ones made elsewhere.
            /// </summary>
            private readonly global::DebuggerShared.Extension_Methods.Helpers.DisposableBooleanFlag _isDismissing =
                (global::DebuggerShared.Extension_Methods.Helpers.DisposableBooleanFlag)false;

            private CompletionSession(EditorIntellisenseController owner, ICompletionSession completionSession, EditorCompletionSet completionSet, IntellisenseSessionEventData triggerData)
            {
                _owner = owner;
                _completionSession = completionSession;
                _completionSet = completionSet;
                _triggerData = triggerData;
                _completionSession.Committed += OnCommitted;
                _completionSession.Dismissed += OnDismissed;
            }

            /// <summary>
            /// A dismissal not made through this wrapper must still clear the controller's state,
            /// so that key events stop being paired with an active session.
            /// </summary>
            private void OnDismissed(object sender, EventArgs e)
            {
                if (!_isDismissing)
                {
                    _owner.ResetCompletionSessionStateToDefault();
                }
            }

            /// <summary>
            /// Applies the same rule to commits made outside Commit.
            /// </summary>
            private void OnCommitted(object sender, EventArgs e)
            {
                if (!_isDismissing)
                {
                    _owner.ResetCompletionSessionStateToDefault();
                }
            }

            private CompletionSession()
            {
            }

            /// <summary>
            /// False for the empty instance and once the broker session has been dismissed. Every
            /// public operation checks it first.
            /// </summary>
            public bool IsActive => _completionSession != null && !_completionSession.IsDismissed;

            public IntellisenseSessionEventData TriggerData => _triggerData;

            public static CompletionSession Empty => _emptyInstance;

            public static CompletionSession Start(EditorIntellisenseController owner, IntellisenseSessionEventData triggerData)
            {
                // Positive tracking moves the point forward when text is inserted exactly at it,
                // so characters typed at the caret stay before the point.
                var position = owner._editorTextView.TextBuffer.CurrentSnapshot.CreateTrackingPoint(owner._editorTextView.Caret.Position.BufferPosition, PointTrackingMode.Positive);

                var session = owner._completionBroker.CreateCompletionSession(owner._editorTextView, position, true);
                var result = Empty;
                // If Start leaves the session dismissed, the empty session is returned and no
                // wrapper is created.
                session.Start();
                if (!session.IsDismissed)
                {
                    // First throws if no completion set has a moniker equal to the content type
                    // name, and the cast requires that set to be an EditorCompletionSet.
                    var sessionCompletionSet =
                        (EditorCompletionSet)session.CompletionSets.First(set => set.Moniker == owner._contentType.TypeName);
                    session.Filter();
                    result = new CompletionSession(owner, session, sessionCompletionSet, triggerData);
                    // A lone match is committed at once and the empty session is returned, so no
                    // session stays open. The commit runs under the flag, so the caller is the one
                    // that pushes the empty state.
                    if (sessionCompletionSet.Completions.Count == 1)
                    {
                        result.Commit();
                        result = Empty;
                    }
                }

                return result;
            }

            public void Commit()
            {
                if (IsActive)
                {
                    // The flag scope keeps OnCommitted from resetting the controller, leaving the
                    // caller to decide which state comes next.
                    using (_isDismissing.ToggleIfDefault())
                    {
                        _completionSession.Commit();
                    }
                }

            }

            public void Dismiss()
            {
                if (IsActive)
                {
                    // The flag scope keeps OnDismissed from resetting the controller. This matters
                    // when a trigger dismisses the old session just before pushing a new one.
                    using (_isDismissing.ToggleIfDefault())
                    {
                        _completionSession.Dismiss();
                    }
                }
            }

            public void Filter()
            {
                if (IsActive)
                {
                    // Updates the current completion session in case word became irrelevant
                    _completionSession.Filter();
                }

            }

            public void MoveCompletionSelection(int offset)
            {
                if (IsActive)
                {
                    // IndexOf returns -1 when the selected completion is not in this set, so Down
                    // lands on index 0 and Up on -2, which is ignored. For example, with 5 items
                    // and index 3 selected, Down gives 4, and a second Down gives 5, which is
                    // dropped, so the selection never wraps.
                    var newIndex = _completionSet.Completions.IndexOf(_completionSession.SelectedCompletionSet.SelectionStatus.Completion) + offset;
                    SetSelection(newIndex);
                }
            }

            private void SetSelection(int newIndex)
            {
                // Out-of-range indexes are ignored. The new status marks the completion as both
                // selected and unique.
                if (IsActive && newIndex >= 0 && newIndex < _completionSet.Completions.Count)
                {
                    var newCompletion = _completionSet.Completions[newIndex];
                    _completionSet.SelectionStatus = new CompletionSelectionStatus(newCompletion, true, true);
                }
            }

            public void MakeIntellisensePopupOpaque()
            {
                if (IsActive)
                {
                    // Only popup presenters have an opacity to change; other presenters are left
                    // unchanged.
                    if (_completionSession.Presenter is IPopupIntellisensePresenter popupIntellisensePresenter)
                        popupIntellisensePresenter.Opacity = 1;
                }
            }

            public void MakeIntellisensePopupSemiTransparent()
            {
                if (IsActive)
                {
                    // This opacity of 0.3 applies while Ctrl is held down, and the preview key-up
                    // handler sets it back to 1.
                    if (_completionSession.Presenter is IPopupIntellisensePresenter popupIntellisensePresenter)
                        popupIntellisensePresenter.Opacity = 0.3;
                }

            }
        }
    }
}
