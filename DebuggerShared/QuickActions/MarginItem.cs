using System.Collections.Generic;
using DebuggerShared.Commands.Menus;
using DebuggerShared.ContextActions;

namespace DebuggerShared.QuickActions
{
    /// <summary>A quick-actions glyph in the editor's margin: its line, its icon and the menu it opens.</summary>
    public class MarginItem
    {
        public MarginItem(IEnumerable<MenuItemViewModel> menuItemViewModels)
        {
            MenuItemViewModels = menuItemViewModels;
        }

        public IEnumerable<MenuItemViewModel> MenuItemViewModels { get; }

        public string DocumentFullPath { get; set; }

        /// <summary>The line of the glyph (one-based, as the margin's line spans count).</summary>
        public int LineNumber { get; set; }

        public int Priority { get; set; }

        public string IconUri { get; set; }

        public VisualStudioMode AvailableInModes { get; set; } = VisualStudioMode.SafeMode;

        /// <summary>The icon the glyph shows in a mode.</summary>
        public virtual string GetEmphasizedIcon(VisualStudioMode mode) => IconUri;
    }
}
