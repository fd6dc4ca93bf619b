using System.Collections.Generic;
using System.Linq;
using DebuggerShared.Visualizer.ContextActions;

namespace DebuggerShared.Commands.Menus
{
    /// <summary>
    /// Builds the menu item of a context: its header, icon, priority, the behaviour shown while it is highlighted, and
    /// whether it is offered at all.
    /// </summary>
    public abstract class MenuItemBuilder<T> : MenuItemBuilder, IMenuItemBuilder<T>
    {
        protected abstract string GetIcon(T context);

        protected abstract RichText GetHeader(T context);

        protected virtual MenuItemPriority GetPriority(T context) => MenuItemPriority.Basic;

        protected virtual ISolvaVexBehaviour GetBehavior(T context) => null;

        protected virtual string GetInputGestureText(T context) => null;

        protected abstract bool IsVisible(T context);

        public virtual MenuItemViewModel Build(T context)
        {
            var viewModel = new MenuItemViewModel
            {
                IsVisible = IsVisible(context)
            };
            if (viewModel.IsVisible)
            {
                Fill(viewModel, context);
            }
            return viewModel;
        }

        /// <summary>
        /// Builds one item for several contexts: the item of the only context, or an item whose sub-items are those of
        /// each context.
        /// </summary>
        public MenuItemViewModel Build(IEnumerable<T> contexts)
        {
            List<T> contextList = contexts.ToList();
            if (contextList.Count == 1)
            {
                return Build(contextList[0]);
            }
            List<MenuItemViewModel> children = contextList.Select(Build).ToList();
            var viewModel = new MenuItemViewModel
            {
                IsVisible = children.Any(c => c.IsVisible),
                Children = children
            };
            if (viewModel.IsVisible)
            {
                viewModel.Header = GetHeader(contextList[0]);
                viewModel.Icon = GetIcon(contextList[0]);
                viewModel.Priority = GetPriority(contextList[0]);
            }
            return viewModel;
        }

        protected virtual void Fill(MenuItemViewModel viewModel, T context)
        {
            viewModel.Header = GetHeader(context);
            viewModel.Icon = GetIcon(context);
            viewModel.Priority = GetPriority(context);
            viewModel.Behavior = GetBehavior(context);
            viewModel.InputGestureText = GetInputGestureText(context);
        }
    }
}
