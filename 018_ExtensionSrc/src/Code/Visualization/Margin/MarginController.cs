/*
 * Keeps one text view's quick-action margin in step with the items the visualization controller
 * reports for that view's document. The first Activate subscribes to settings, trial data,
 * debug-mode and view-close events. While active, the controller also listens for context-action
 * changes, layout changes and buffer edits, and each of these rebuilds the items for a set of
 * one-based line spans. Items are removed by a predicate and refetched from the controller; glyphs
 * are fully redrawn when the set changed, otherwise only moved vertically. Every path reads its
 * state through ViewModel, so the margin's DataContext must be a QuickActionsViewModel.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using DebuggerShared;
using DebuggerShared.ContextActions;
using DebuggerShared.Extension_Methods;
using DebuggerShared.Helpers.License;
using DebuggerShared.Misc;
using DebuggerShared.QuickActions;
using DebuggerShared.Services;
using DebuggerShared.Services.ErrorNotification;
using DebuggerShared.Visualizer.ContextActions;
using Microsoft.VisualStudio.Text;
using Microsoft.VisualStudio.Text.Editor;
using Microsoft.VisualStudio.Text.Formatting;
using SolvaVex.Infrastructure.ExtensionMethods;

namespace Visualizer2010.Margin
{
    /// <summary>
    /// All displayed state lives in the margin's view model; this class only adds and removes items
    /// and sets their position, visibility and icon.
    /// </summary>
    public class MarginController : IDisposable
    {
        private readonly IWpfTextView _textView;
        private readonly QuickActionMargin _margin;
        private readonly ITrialData _trialData;
        private readonly ContextActionsVisualizationController _visualizationController;

        /// <summary>
        /// Assigned in Initialize, and Dispose unsubscribes from this same instance.
        /// </summary>
        private BugAidSettings _bugAidSettings;
        private bool _isEnabled;
        /// <summary>
        /// Guards Initialize so that its event subscriptions are made only once, on the first
        /// Activate.
        /// </summary>
        private bool _isInitialized;
        /// <summary>
        /// The pending debounced buffer-change notification, or null when none is waiting.
        /// </summary>
        private DelayedActionRunner _bufferChangedNotificationAction;
        /// <summary>
        /// An edit arriving within this window cancels the pending notification and restarts the
        /// wait.
        /// </summary>
        private readonly TimeSpan _notificationDelay = TimeSpan.FromMilliseconds(350);
        /// <summary>
        /// Static, so every controller reads the same toggle.
        /// </summary>
        private static readonly MarginItemsFeatureToggle _marginItemsFeatureToggle = new MarginItemsFeatureToggle();

        public MarginController(IWpfTextView textView, QuickActionMargin margin, ITrialData trialData, ContextActionsVisualizationController visualizationController)
        {
            _textView = textView;
            _margin = margin;
            _trialData = trialData;
            _visualizationController = visualizationController;
        }

        /// <summary>
        /// Matches on the one-based line, so callers must pass a one-based number; returns null
        /// when no item sits on that line.
        /// </summary>
        public MarginItemViewModel GetMarginItemAtLine(int line)
        {
            return ViewModel.MarginItems.FirstOrDefault(item => item.LineNumberOneBased == line);
        }

        /// <summary>
        /// HandleSettingsChanged runs before the subscriptions, so the margin width and enabled
        /// state are set even if no setting ever changes afterwards.
        /// </summary>
        private void Initialize()
        {
            _isInitialized = true;
            _bugAidSettings = BugAidSettings.Default;
            HandleSettingsChanged();
            _bugAidSettings.PropertyChanged += OnSettingsChanged;
            _trialData.PropertyChanged += OnSettingsChanged;
            _visualizationController.DebugModeChanged += OnDebugModeChanged;
            _textView.Closed += OnTextViewClosed;
        }

        /// <summary>
        /// A debug-mode change can alter which items are hidden and which icon is emphasized, so a
        /// full redraw is needed; inactive views are skipped.
        /// </summary>
        private void OnDebugModeChanged(object sender, EventArgs eventArgs)
        {
            if (ViewModel.IsActive)
            {
                RedrawGlyphs();
            }
        }

        /// <summary>
        /// Deactivate runs first to clear the items and unhook the active-only handlers; then the
        /// handlers added by Initialize are removed.
        /// </summary>
        public void Dispose()
        {
            Deactivate();
            _bugAidSettings.PropertyChanged -= OnSettingsChanged;
            _trialData.PropertyChanged -= OnSettingsChanged;
            _visualizationController.DebugModeChanged -= OnDebugModeChanged;
            _textView.Closed -= OnTextViewClosed;
        }

        /// <summary>
        /// Does nothing if the view is already active or the feature is disabled; failures are
        /// logged and never rethrown to the editor.
        /// </summary>
        internal void Activate()
        {
            try
            {
                if (!_isInitialized)
                {
                    Initialize();
                }
                if (ViewModel.IsActive || !IsEnabled)
                {
                    return;
                }
                ViewModel.IsActive = true;
                _visualizationController.ContextActionsChanged += OnContextActionsChanged;
                _textView.LayoutChanged += TextViewOnLayoutChanged;
                _textView.TextBuffer.Changed += OnTextBufferChanged;
                // Initial fill, covering only the lines visible at activation time.
                UpdateMarginItems(GetVisibleLineSpanCollection ());
            }
            catch (Exception e)
            {
                ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI("Error while activating view", e);
            }
        }

        /// <summary>
        /// Removing a handler that was never added is a no-op for .NET events, so this can run even
        /// when Activate returned early.
        /// </summary>
        internal void Deactivate()
        {
            try
            {
                ViewModel.IsActive = false;
                ViewModel.MarginItems.Clear();
                _visualizationController.ContextActionsChanged -= OnContextActionsChanged;
                _textView.LayoutChanged -= TextViewOnLayoutChanged;
                _textView.TextBuffer.Changed -= OnTextBufferChanged;
            }
            catch (Exception e)
            {
                ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI("Error while dectivating view", e);
            }
        }

        private void OnSettingsChanged(object sender, PropertyChangedEventArgs e)
        {
            try
            {
                HandleSettingsChanged();
            }
            catch (Exception ex)
            {
                ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI("Failed to handle OnSettingsChanged", ex);
            }
        }

        /// <summary>
        /// The feature toggle alone decides enablement; a PropertyChanged from either settings or
        /// trial data re-reads it.
        /// </summary>
        private void HandleSettingsChanged()
        {
            IsEnabled = _marginItemsFeatureToggle.IsEnabled;
        }

        /// <summary>
        /// The setter runs on every settings change, even when the value is unchanged: a width of
        /// 20 shows the margin, 0 collapses it, and glyphs are redrawn each time.
        /// </summary>
        private bool IsEnabled
        {
            get
            {
                return _isEnabled;
            }
            set
            {
                _isEnabled = value;
                _margin.Width = _isEnabled ? 20 : 0;
                RedrawGlyphs();
            }
        }

        private void OnContextActionsChanged(object sender, MarginItemsChangedEventArgs e)
        {
            try
            {
                // The event is raised for any document, so only changes for this view's file,
                // compared by file name, are applied.
                if (!e.FullPath.IsSameFileName(GetDocumentFullPath()) || !IsEnabled)
                {
                    return;
                }

                UpdateMarginItems(e.AffectedLines);
            }
            catch (Exception ex)
            {
                ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI("Failed to update ContextActions", ex);
            }
        }

        private void UpdateMarginItems(NormalizedLineSpanCollection affectedLinesCollection)
        {
            Predicate<ContextActionsViewModel> removalPredicate =
                mi => affectedLinesCollection.Any(span => span.Contains(mi.LineNumberOneBased));

            var itemsToAdd = _visualizationController.GetMarginItems(GetDocumentFullPath(), affectedLinesCollection).ToList();

            UpdateMarginItems(removalPredicate, itemsToAdd);
        }

        /// <summary>
        /// A full redraw happens only when the item set changed; otherwise only each item's Top is
        /// recomputed.
        /// </summary>
        private void UpdateMarginItems(Predicate<ContextActionsViewModel> removalPredicate, List<ContextActionsViewModel> itemsToAdd)
        {
            int removedCount = ViewModel.MarginItems.RemoveWhere(removalPredicate);
            ViewModel.MarginItems.AddRange(itemsToAdd);

            if (removedCount > 0 || itemsToAdd.Any())
            {
                RedrawGlyphs();
            }
            else
            {
                RepositionGlyphs();
            }
        }

        /// <summary>
        /// Updates position only; IsHidden and the icon keep their last values.
        /// </summary>
        private void RepositionGlyphs()
        {
            foreach (ContextActionsViewModel item in ViewModel.MarginItems)
            {
                item.Top = CalculateTop(item.LineNumberZeroBased);
            }
        }

        /// <summary>
        /// The path is resolved through the editor adapter on every call, not cached.
        /// </summary>
        private string GetDocumentFullPath()
        {
            var vsTextView = VisualStudioServices.VsEditorAdaptersFactoryService.GetViewAdapter(_textView);
            return vsTextView.GetFullPath();
        }

        private void TextViewOnLayoutChanged(object sender, TextViewLayoutChangedEventArgs e)
        {
            try
            {
                if (!IsEnabled)
                {
                    return;
                }

                // We want to refresh margin items when the text edit version stays the same.
                // This condition implies that we are on margin item refresh scenario.
                // E.g. after ctrl+n or shrinking margin to show only lines with quick actions.
                if (e.NewViewState.EditSnapshot.Version != e.OldViewState.EditSnapshot.Version)
                {
                    // Layout changes caused by an edit are left to OnTextBufferChanged and its
                    // delayed provider notification.
                    return;
                }

                // scroll event
                if (e.IsVerticalScrollSameAsBefore())
                {
                    return;
                }

                // remove all lines that are not currently visible and add context actions for new lines are visible
                Predicate<ContextActionsViewModel> removalPredicate =
                    mi => !IsLineCurrentlyVisible(mi.LineNumberZeroBased);

                var affectedLinesCollection = new NormalizedLineSpanCollection(e.NewOrReformattedLines
                    .Where(line => ViewModel.MarginItems.All(ei => ei.LineNumberZeroBased != line.GetLineNumberZeroBased()))
                    .Select(line => new Span(line.GetLineNumberOneBased(), 1)));

                var itemsToAdd = _visualizationController.GetMarginItems(GetDocumentFullPath(), affectedLinesCollection).ToList();

                UpdateMarginItems(removalPredicate, itemsToAdd);
            }
            catch (Exception ex)
            {
                ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI("Failed to handle TextView.LayoutChanged", ex);
            }
        }

        private void OnTextBufferChanged(object sender, TextContentChangedEventArgs e)
        {
            try
            {
                // Run this async, because text view does not know what are its visible lines yet
                if (_bufferChangedNotificationAction != null)
                {
                    // Debounces edits, so a burst of typing yields a single notification 350 ms
                    // after the last change.
                    _bufferChangedNotificationAction.Cancel();
                }
                _bufferChangedNotificationAction = DelayedActionRunner.Run(_notificationDelay, () =>
                {
                    // Cleared before notifying, so that the next edit does not cancel a runner
                    // that has already fired.
                    _bufferChangedNotificationAction = null;
                    NotifyBufferChanged();
                });
            }
            catch (Exception ex)
            {
                ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI("Failed to handle TextView.Buffer.Changed", ex);
            }
        }

        private void NotifyBufferChanged()
        {
            // Providers receive the visible lines as one-based spans, the same form
            // UpdateMarginItems uses.
            _visualizationController.NotifyProvidersBufferChanged(GetDocumentFullPath(), GetVisibleLineSpanCollection());
        }

        private NormalizedLineSpanCollection GetVisibleLineSpanCollection()
        {
            return new NormalizedLineSpanCollection(_textView.GetVisibleSnapshotSpans().Select(s =>
            {
                int startLine = _textView.TextSnapshot.GetLineNumberFromPosition(s.Start.Position);
                int endLine = _textView.TextSnapshot.GetLineNumberFromPosition(s.End.Position);

                return new Span(startLine + 1, endLine - startLine + 1);
            }));
        }

        private void OnTextViewClosed(object sender, EventArgs eventArgs)
        {
            try
            {
                // Closing the view disposes the controller, which detaches it from every event it
                // subscribed to.
                Dispose();
            }
            catch (Exception ex)
            {
                ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI("Failed to handle TextView.Closed", ex);
            }
        }

        private bool IsLineCurrentlyVisible(int lineNumberZeroBased)
        {
            // Line numbers outside the current snapshot are treated as not visible.
            if (lineNumberZeroBased < 0 || lineNumberZeroBased >= _textView.TextSnapshot.LineCount)
            {
                return false;
            }

            // A zero-length span at the line's start intersects the formatted lines only when that
            // line's start lies within them.
            return _textView.TextViewLines.IntersectsBufferSpan(new SnapshotSpan(_textView.TextSnapshot.GetLineFromLineNumber(lineNumberZeroBased).Start, 0));
        }

        /// <summary>
        /// Recomputes each item's position, visibility, height and icon; it returns without changes
        /// while the view is disabled or inactive.
        /// </summary>
        private void RedrawGlyphs()
        {
            if (!IsEnabled || !ViewModel.IsActive)
            {
                return;
            }

            foreach (ContextActionsViewModel item in ViewModel.MarginItems)
            {
                double top = CalculateTop(item.LineNumberZeroBased);

                // An item is hidden when its top is NaN or when its mode flags share no bit with
                // the current mode. For example, mode 2 with AvailableInModes 5 (1|4) gives 2 & 5
                // = 0, so the item is hidden.
                item.IsHidden = !IsEnabled || double.IsNaN(top) || (_visualizationController.VisualStudioMode & item.AvailableInModes) == 0;

                item.Top = top;
                item.Height = double.NaN;
                item.IconUri = item.GetEmphasizedIcon(_visualizationController.VisualStudioMode);
            }
        }

        /// <summary>
        /// Returns the line's top relative to the viewport, for example TextTop 340 minus
        /// ViewportTop 300 gives 40, or NaN when the line has no fully visible formatted line of
        /// its own.
        /// </summary>
        private double CalculateTop(int lineNumber)
        {
            // If the line is not on buffer (e.g remove using by mistake from the end)
            // TextViewLines.GetTextViewLineContainingBufferPosition will return a nonsense line.
            if (lineNumber < 0 || lineNumber >= _textView.TextSnapshot.LineCount)
            {
                return Double.NaN;
            }
            ITextSnapshotLine startLine = _textView.TextSnapshot.GetLineFromLineNumber(lineNumber);
            // If the line is not on buffer than GetTextViewLineContainingBufferPosition will return the
            // last line and the following checks will fail.
            if (startLine == null ) return Double.NaN;
            IWpfTextViewLine line = _textView.TextViewLines.GetTextViewLineContainingBufferPosition(startLine.Start);
            // A line counts as placed only if the formatted line's extent matches the buffer line
            // exactly and it is fully visible; partially visible lines get NaN and are hidden.
            if (line == null || line.Extent != startLine.Extent || line.VisibilityState != VisibilityState.FullyVisible)
            {
                return Double.NaN;
            }
            return line.TextTop - _textView.ViewportTop;
        }

        private QuickActionsViewModel ViewModel
        {
            // Read from the DataContext on every access; the "as" cast yields null if the
            // DataContext is any other type.
            get { return _margin.DataContext as QuickActionsViewModel; }
        }
    }
}
