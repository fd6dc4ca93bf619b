/*
 * Keeps at most one margin controller active, following whichever editor view has focus. On each
 * document-window focus event it gets the WPF text view behind the frame and looks up the
 * controller that QuickActionMarginProvider stored on that view. It then deactivates the previous
 * controller and activates the new one. Closing the tracked view deactivates its controller. The
 * focus subscription made in the constructor lasts until Dispose.
 */
using System.ComponentModel.Composition;
using System.Diagnostics.CodeAnalysis;
using DebuggerShared.Extension_Methods;
using DebuggerShared.Extension_Methods.IVsTextViewEx;
using DebuggerShared.Services;
using DebuggerShared.Services.EventArgs;
using Microsoft.VisualStudio.Text.Editor;
using Microsoft.VisualStudio.TextManager.Interop;
using System;

namespace Visualizer2010.Margin
{
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class ActiveMarginTracker : IDisposable
    {
        private MarginController _activeMarginController;
        private ITextView _activeTextView;

        public ActiveMarginTracker()
        {
            VisualStudioEvents.DocumentWindowFocused += OnDocumentWindowFocused;
        }

        /// <summary>
        /// True only while a controller is active; QuickActionsMenuBuilder uses this to enable its
        /// command.
        /// </summary>
        public bool IsMarginItemVisible => _activeMarginController != null;

        private void OnDocumentWindowFocused(object sender, DocumentWindowArgs e)
        {
            IVsTextView activeTextView = e.Frame.SafeGetTextView();

            if (activeTextView == null) return;

            var activeTextViewHost = activeTextView.GetTextViewHost();

            if (activeTextViewHost == null) return;

            var activeTextView2 = activeTextViewHost.TextView;
            // Removing the handler before adding it keeps one handler per view when the same view
            // gains focus repeatedly.
            activeTextView2.Closed -= OnTextViewClosed;
            activeTextView2.Closed += OnTextViewClosed;
            _activeTextView = activeTextView2;

            MarginController marginController = QuickActionMarginProvider.GetController(activeTextView2);

            // Refocusing the same view leaves its controller untouched; a view with no controller
            // still deactivates the old one and leaves the field null.
            if (marginController != _activeMarginController)
            {
                DeactivateMargin();
                _activeMarginController = marginController;

                _activeMarginController?.Activate();
            }
        }

        private void OnTextViewClosed(object sender, EventArgs e)
        {
            var closedView = sender as ITextView;
            // Every closed view drops the handler, but state is cleared only for the tracked view,
            // so closing a background view keeps the active controller.
            if (closedView != null) closedView.Closed -= OnTextViewClosed;
            if (closedView != null && closedView == _activeTextView)
            {
                _activeTextView = null;
                DeactivateMargin();
            }
        }

        private void DeactivateMargin()
        {
            if (_activeMarginController != null)
            {
                _activeMarginController.Deactivate();
                _activeMarginController = null;
            }
        }

        public void Dispose()
        {
            VisualStudioEvents.DocumentWindowFocused -= OnDocumentWindowFocused;
        }
    }
}
