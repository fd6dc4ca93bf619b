using System.Collections.Generic;
using DebuggerShared.Commands.Menus;
using DebuggerShared.Visualizer.ContextMenuProvider.Factory;

namespace SolvaVex.DebuggerSharedPro.Commands.Menus
{
    /// <summary>The menus of a value shown over the code: its context menu and its wand (quick action) menu.</summary>
    internal interface ISimplifyContextMenuFactory
    {
        IEnumerable<MenuItemViewModel> GetContextMenuItems(ExpressionTextAndValue context);

        IEnumerable<MenuItemViewModel> GetWandMenuItems(ExpressionTextAndValue context);
    }
}
