using System.Collections.Generic;
using System.Linq;
using DebuggerShared.Commands.Menus;
using DebuggerShared.QuickActions;

namespace DebuggerShared.ContextActions
{
    /// <summary>Makes the margin items of a context kind from the menu item builders exported for it.</summary>
    public abstract class ContextActionsProvider<T>
    {
        private readonly IReadOnlyList<IMenuItemBuilder<T>> _menuItemBuilders;

        protected ContextActionsProvider(IEnumerable<IMenuItemBuilder<T>> menuItemBuilders)
        {
            _menuItemBuilders = menuItemBuilders.ToList();
        }

        protected MarginItem CreateMarginItem(T context, int priority, int lineNumber, string documentFullPath, string iconUri,
            VisualStudioMode availableInModes = VisualStudioMode.SafeMode)
        {
            return Fill(new MarginItem(BuildMenu(context)), priority, lineNumber, documentFullPath, iconUri, availableInModes);
        }

        protected MarginItem CreateIconChangingMarginItem(T context, int priority, int lineNumber, string documentFullPath, string iconUri,
            VisualStudioMode availableInModes = VisualStudioMode.SafeMode)
        {
            return Fill(new IconChangingMarginItem(BuildMenu(context)), priority, lineNumber, documentFullPath, iconUri, availableInModes);
        }

        // The items the builders offer for the context, most important first.
        private IReadOnlyList<MenuItemViewModel> BuildMenu(T context)
        {
            return _menuItemBuilders.Select(builder => builder.Build(context))
                .Where(item => item != null && item.IsVisible)
                .OrderBy(item => item.Priority)
                .ToList();
        }

        private static MarginItem Fill(MarginItem item, int priority, int lineNumber, string documentFullPath, string iconUri, VisualStudioMode availableInModes)
        {
            item.Priority = priority;
            item.LineNumber = lineNumber;
            item.DocumentFullPath = documentFullPath;
            item.IconUri = iconUri;
            item.AvailableInModes = availableInModes;
            return item;
        }
    }
}
