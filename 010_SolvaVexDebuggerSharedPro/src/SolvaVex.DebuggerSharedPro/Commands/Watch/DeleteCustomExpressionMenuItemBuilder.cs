/*
 * Builds the watch context-menu entry that removes a custom expression. It pairs the injected
 * DeleteCustomExpressionWatchCommand with its icon key and the header "Delete custom expression".
 * Whether the entry is enabled is left to that command.
 */
#region Using Directives

using System.ComponentModel.Composition;
using DebuggerShared.Commands;
using DebuggerShared.Commands.Menus;
using DebuggerShared.Visualizer.ContextActions;
using DebuggerShared.Visualizer.Factory;
using SolvaVex.DebuggerSharedPro.Visualizer.ContextMenuProvider.Factory;

#endregion

namespace SolvaVex.DebuggerSharedPro.Commands.Watch
{
    [Export, PartCreationPolicy(CreationPolicy.Shared)]
    public class DeleteCustomExpressionMenuItemBuilder : OzCommandMenuItemBuilder<WatchContextData>
    {
        [ImportingConstructor]
        public DeleteCustomExpressionMenuItemBuilder(DeleteCustomExpressionWatchCommand command) : base(command)
        {
        }

        protected override string GetIcon(WatchContextData context)
        {
            return "WatchMenu_RemoveCustomExpression";
        }

        protected override RichText GetHeader(WatchContextData context)
        {
            return MakeHeader("Delete custom expression");
        }
    }
}
