/*
 * Builds the breakpoint context menu for an expression from builders injected as imported
 * properties. GetMenuItems yields the delete item and then the edit item, so the menu always shows
 * them in that order. Each item is built only when the caller enumerates the sequence.
 */
using System.ComponentModel.Composition;
using System.Collections.Generic;
using DebuggerShared.Commands.Menus;
using DebuggerShared.Visualizer.ContextMenuProvider.Factory;
using SolvaVex.DebuggerSharedPro.Commands.Context;

namespace SolvaVex.DebuggerSharedPro.Commands.Menus
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export]
    public class BreakpointsMenuFactory : MenuFactory<ExpressionTextAndValue>
    {
        [Import] public DeleteSetterBreakpointMenuItemBuilder DeleteSetterBreakpointMenuItemBuilder { get; set; }
        [Import] public EnableSetterBreakpointMenuItemBuilder EnableSetterBreakpointMenuItemBuilder { get; set; }
        [Import] public DisableSetterBreakpointMenuItemBuilder DisableSetterBreakpointMenuItemBuilder { get; set; }
        [Import] public EditSetterBreakpointMenuItemBuilder EditSetterBreakpointMenuItemBuilder { get; set; }

        /// <summary>
        /// Iterator method: nothing is built until enumeration, and enumerating twice calls each
        /// builder again.
        /// </summary>
        public IEnumerable<MenuItemViewModel> GetMenuItems(ExpressionTextAndValue context)
        {
            yield return DeleteSetterBreakpointMenuItemBuilder.Build(context);
            yield return EditSetterBreakpointMenuItemBuilder.Build(context);
        }
    }
}
