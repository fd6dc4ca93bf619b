using System.Collections.Generic;
using System.Linq;

namespace DebuggerShared.Commands.Menus
{
    /// <summary>An item that opens a sub-menu: it is offered when any of its sub-items is.</summary>
    public abstract class NestedMenuItemBuilder<T> : MenuItemBuilder<T>
    {
        protected abstract IEnumerable<MenuItemViewModel> GetChildren(T context);

        protected override bool IsVisible(T context) => GetChildren(context).Any(c => c != null && c.IsVisible);

        protected override void Fill(MenuItemViewModel viewModel, T context)
        {
            base.Fill(viewModel, context);
            viewModel.Children = GetChildren(context).Where(c => c != null).ToList();
        }
    }
}
