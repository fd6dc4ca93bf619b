/*
 * Supplies the context-actions menu command and its handlers. The command is built through the
 * base class's trial-protected helper. Its status handler enables it only when context actions are
 * enabled in settings and ActiveMarginTracker reports an active margin controller. Invoking it
 * reads the line of the active text view's selection start and finds that line's margin view model
 * through IMarginItemFinder. It then opens that view model's submenu.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using DebuggerShared;
using DebuggerShared.Extension_Methods;
using System;
using System.ComponentModel.Design;
using DebuggerShared.Package;
using DebuggerShared.Package.Menus;
using DebuggerShared.QuickActions;
using DebuggerShared.Services;
using DebuggerShared.Services.ErrorNotification;
using DebuggerShared.Visualizer.ContextActions;
using DebuggerShared.Visualizer.Factory;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.TextManager.Interop;


namespace Visualizer2010.Margin
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class QuickActionsMenuBuilder : MenuCommandBuilderBase
    {
        private readonly ActiveMarginTracker _activeMarginTracker;
        private readonly BugAidSettings _settings;
        private readonly IMarginItemFinder _marginItemFinder;

        [ImportingConstructor]
        public QuickActionsMenuBuilder(IMarginItemFinder marginItemFinder, ActiveMarginTracker activeMarginTracker, IAboutWindowPresenter aboutWindowPresenter) : base(aboutWindowPresenter)
        {
            try
            {
                _settings = BugAidSettings.Default;
                _marginItemFinder = marginItemFinder;
                _activeMarginTracker = activeMarginTracker;
            }
            catch (Exception e)
            {
                ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI("Error in MEF ctor", e);
            }
        }

        public override IEnumerable<MenuCommand> GetMenuItems()
        {
            var containMenu = GetTrialProtectedMenuItem(SolvaVexCommands.ContextActions, ShowCaretContextActions, ShouldShowContextActions);
            // One command is yielded; because this is an iterator, the item is built only when the
            // caller enumerates.
            yield return containMenu;
        }

        private void ShowCaretContextActions()
        {
            IVsTextView activeCodeView = VisualStudioServices.VsTextManager.GetActiveView();
            int caretLine = activeCodeView.GetSelection().GetBeginLocation().Line;

            ContextActionsViewModel viewModel = _marginItemFinder.GetMarginItemViewModel(activeCodeView, caretLine);

            // With no margin item at that line, or no controller for the view, the command does
            // nothing.
            if (viewModel == null)
            {
                return;
            }

            viewModel.IsSubmenuOpen = true;
        }


        private void ShouldShowContextActions(object sender, EventArgs eventArgs)
        {
            // Senders other than OleMenuCommand are ignored, leaving the command state unchanged.
            if (sender is OleMenuCommand command)
            {
                command.Enabled = _settings.IsContextActionsEnabled && _activeMarginTracker.IsMarginItemVisible;
            }
        }
    }
}
