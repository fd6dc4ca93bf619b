/*
 * Shows a quick-actions icon in the editor margin at the caret line while the caret context finder
 * reports a context. ContextCreated rebuilds the margin item from the context and the menu
 * builders and marks it visible. ContextDestroyed hides the item and clears the exception
 * provider's item. Each time, the affected line is reported through MarginItemsChanged so the
 * margin asks again through GetMarginItems. A theme change forces the finder to rebuild at once,
 * so the icon is recreated.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using DebuggerShared.Commands.Menus;
using DebuggerShared.ContextActions;
using DebuggerShared.Extension_Methods;
using DebuggerShared.Misc;
using DebuggerShared.QuickActions;
using DebuggerShared.Services.ErrorNotification;
using DebuggerShared.Themes;
using EnvDTE;
using SolvaVex.DebuggerSharedPro.ContextActions.Exceptions;
using SolvaVex.Infrastructure.ExtensionMethods;
using Span = Microsoft.VisualStudio.Text.Span;

namespace SolvaVex.DebuggerSharedPro.ContextActions
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal class CaretMarginItemsProvider : ContextActionsProvider<CaretContextData>, IMarginItemsProvider
    {
        /// <summary>
        /// Starts as an empty placeholder, so its line and path can be read before the first
        /// context arrives. Each ContextCreated replaces it with a new item.
        /// </summary>
        private MarginItem _caretMarginItem;

        private readonly CaretContextFinder _contextFinder;
        private IThemingManager _themingManager;
        private readonly ExceptionsMarginItemProvider _exceptionMarginItem;
        private const int Priority = 1000;
        /// <summary>
        /// The item is offered only while this is true, and it also prevents repeated hide
        /// notifications.
        /// </summary>
        private bool _caretMarginItemVisible;

        public event EventHandler<MarginItemsChangedEventArgs> MarginItemsChanged = (a, b) => { };

        [ImportingConstructor]
        public CaretMarginItemsProvider([ImportMany] IEnumerable<IMenuItemBuilder<CaretContextData>> menuItemBuilders,
            CaretContextFinder contextFinder,
            IThemingManager themingManager,
            ExceptionsMarginItemProvider exceptionMarginItem)
            : base(menuItemBuilders)
        {
            try
            {
                _contextFinder = contextFinder;
                _themingManager = themingManager;
                _exceptionMarginItem = exceptionMarginItem;
                _caretMarginItem = new IconChangingMarginItem(Enumerable.Empty<MenuItemViewModel>())
                { IconUri = "QuickActions" };
                _contextFinder.ContextCreated += OnCaretContextCreated;
                _contextFinder.ContextDestroyed += OnCaretContextDestroyed;
                _themingManager.ThemeChanged += ThemingManagerOnThemeChanged;
            }
            catch (Exception e)
            {
                ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI("Error in MEF ctor", e);
            }
        }

        private void ThemingManagerOnThemeChanged(object sender, ThemeChangedEventArgs themeChangedEventArgs)
        {
            _contextFinder.ForceUpdate();
        }

        private void OnCaretContextDestroyed(object sender, EventArgs eventArgs)
        {
            // Every caret move raises ContextDestroyed, so returning when the item is already
            // hidden avoids one margin refresh per move.
            if (!_caretMarginItemVisible)
                return;
            _caretMarginItemVisible = false;
            _exceptionMarginItem.Clear();
            RaiseMarginItemsChanged();
        }

        private void OnCaretContextCreated(object sender, CaretContextChangedEventArgs e)
        {
            try
            {
                _caretMarginItemVisible = true;
                HandleCaretAppeared(e);
                RaiseMarginItemsChanged();
            }
            catch (Exception ex)
            {
                ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI("Error occurred due to caret movement: " + ex, ex);
            }
        }

        private void RaiseMarginItemsChanged()
        {
            var span = new NormalizedLineSpanCollection(new[] { new Span(_caretMarginItem.LineNumber, 1) });
            MarginItemsChanged(this, new MarginItemsChangedEventArgs(_caretMarginItem.DocumentFullPath, span));
        }

        private void HandleCaretAppeared(CaretContextChangedEventArgs e)
        {
            // Builds the item with priority 1000 at the caret line of the context's file,
            // replacing the previous one.
            _caretMarginItem = CreateIconChangingMarginItem(e.Context, Priority, e.Context.CaretLocation.Line,
                e.Context.CurrentFileFullPath, GetRegularQuickActionIcon(e), VisualStudioMode.SafeMode);
        }

        public IEnumerable<MarginItem> GetMarginItems(string documentFullPath,
            Span lines)
        {
            // All four checks must pass: the item is visible, the document matches, its line falls
            // in the requested span, and it has at least one menu entry. An item with an empty
            // menu is never shown.
            if (_caretMarginItemVisible && _caretMarginItem.DocumentFullPath.IsSameFileName(documentFullPath) && lines.Contains(_caretMarginItem.LineNumber) &&
                _caretMarginItem.MenuItemViewModels.Any())
                yield return _caretMarginItem;
        }


        public void NotifyBufferChanged(string documentFullPath, NormalizedLineSpanCollection lineCollection)
        {
            // no implementation need here; the margin item gets erased after a delayed period
            // after the user modifies the text
        }

        private string GetRegularQuickActionIcon(CaretContextChangedEventArgs e)
        {
            // Break mode selects the debugging variant of the icon; every other debugger mode gets
            // the regular one.
            return e.Context.Mode != dbgDebugMode.dbgBreakMode
                ? "QuickActions"
                : "QuickActions_DebuggingFlat";
        }
    }
}
