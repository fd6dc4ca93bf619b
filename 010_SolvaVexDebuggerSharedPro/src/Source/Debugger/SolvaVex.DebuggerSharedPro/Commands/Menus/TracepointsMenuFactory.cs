using System.Collections.Generic;
using System.ComponentModel.Composition;
using DebuggerShared.Commands.Context;
using SolvaVex.DebuggerSharedPro.Commands.Context;
using SolvaVex.DebuggerSharedPro.Commands.QuickActions.Context;
using DebuggerShared.Commands.Menus;
using DebuggerShared.Visualizer;
using DebuggerShared.Visualizer.ContextMenuProvider.Factory;

namespace SolvaVex.DebuggerSharedPro.Commands.Menus
{
    /// <summary>
    /// The builders are filled by property import after construction, so GetMenuItems depends on
    /// composition having completed.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export]
    public class TracepointsMenuFactory : MenuFactory<ExpressionTextAndValue>
    {

        [Import]
        public DeleteSetterTracepointMenuItemBuilder DeleteSetterTracepointMenuItemBuilder { get; set; }

        [Import]
        public EnableSetterTracepointMenuItemBuilder EnableSetterTracepointMenuItemBuilder { get; set; }

        [Import]
        public DisableSetterTracepointMenuItemBuilder DisableSetterTracepointMenuItemBuilder { get; set; }

        [Import]
        public EditSetterTracepointMenuItemBuilder EditSetterTracepointMenuItemBuilder { get; set; }

        /// <summary>
        /// Yields the delete item and then the edit item, each built only when the sequence is
        /// enumerated.
        /// </summary>
        public IEnumerable<MenuItemViewModel> GetMenuItems(ExpressionTextAndValue context)
        {
            yield return DeleteSetterTracepointMenuItemBuilder.Build(context);
            yield return EditSetterTracepointMenuItemBuilder.Build(context);
        }
    }
}
