/*
 * Builds the watch context-menu entry for DeleteObjectIdWatchCommand. It supplies only the icon
 * key and the header "Delete Object ID". When the entry is enabled and what it does are decided by
 * the injected command.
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
    public class DeleteObjectIdMenuItemBuilder : OzCommandMenuItemBuilder<WatchContextData>
    {
        [ImportingConstructor]
        public DeleteObjectIdMenuItemBuilder(DeleteObjectIdWatchCommand command) : base(command)
        {
        }

        protected override string GetIcon(WatchContextData context)
        {
            return "WatchMenu_DeleteObjectID";
        }

        protected override RichText GetHeader(WatchContextData context)
        {
            return MakeHeader("Delete Object ID");
        }
    }
}
