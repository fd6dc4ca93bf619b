using System.Collections.Generic;
using System.Linq;
using DebuggerShared.Commands.Menus;
using DebuggerShared.ContextActions;

namespace DebuggerShared.QuickActions
{
    /// <summary>A margin item whose glyph shows, while the debugger is in break mode, the icon of its first offered command.</summary>
    public class IconChangingMarginItem : MarginItem
    {
        public IconChangingMarginItem(IEnumerable<MenuItemViewModel> menuItemViewModels) : base(menuItemViewModels)
        {
        }

        public override string GetEmphasizedIcon(VisualStudioMode mode)
        {
            if ((mode & VisualStudioMode.BreakMode) == 0)
                return IconUri;
            var first = MenuItemViewModels.FirstOrDefault(item => item.IsVisible && !item.IsSeparator && !string.IsNullOrEmpty(item.Icon));
            return first?.Icon ?? IconUri;
        }
    }
}
