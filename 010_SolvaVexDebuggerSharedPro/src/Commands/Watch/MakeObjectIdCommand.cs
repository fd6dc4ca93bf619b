/*
 * Adds a "Make Object ID" watch menu item that asks the debugger to assign an object ID to the
 * selected value. The builder supplies the icon and header. Through SingleWatchTreeNodeCommand,
 * the command works on the one selected node and reaches that node's first value through the
 * ISupportsObjectId interface.
 */
using System;
using System.ComponentModel.Composition;
using SolvaVex.DebuggerSharedPro.Visualizer.ContextMenuProvider.Factory;
using SolvaVex.DebuggerSharedPro.Visualizer.WatchTree.Model;
using DebuggerShared;
using DebuggerShared.Commands;
using DebuggerShared.Commands.Menus;
using DebuggerShared.Controller;
// using DebuggerShared.Debugger; (no source holds this namespace, and nothing here comes from it)
using DebuggerShared.Helpers;
using static DebuggerShared.Services.VisualStudioServices;
using DebuggerShared.Visualizer.ContextActions;
using DebuggerShared.Visualizer.Session;

namespace SolvaVex.DebuggerSharedPro.Commands.Watch
{
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class MakeObjectIdMenuItemBuilder : OzCommandMenuItemBuilder<WatchContextData>
    {
        [ImportingConstructor]
        public MakeObjectIdMenuItemBuilder(MakeObjectIdWatchCommand command) : base(command)
        {
        }

        protected override string GetIcon(WatchContextData context)
        {
            return "WatchMenu_MakeObjectID";
        }

        protected override RichText GetHeader(WatchContextData context)
        {
            return MenuItemBuilder.MakeHeader("Make Object ID");
        }
    }

    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class MakeObjectIdWatchCommand : SingleWatchTreeNodeCommand
    {
        protected override bool CanExecuteImpl(WatchTreeNode node)
        {
            // Only the node's first value is considered. The command is disabled when that value
            // does not implement ISupportsObjectId, cannot have an ID, or already has one, so it
            // does not request a second ID.
            var value = node.Values[0].ObjectValue as ISupportsObjectId;
            return value != null && value.CanHaveObjectId() && value.HasObjectId() == false;
        }

        protected override void ExecuteImpl(WatchTreeNode node)
        {
            ((ISupportsObjectId)node.Values[0].ObjectValue).MakeObjectId();
            // After the ID is created, the whole tree is re-evaluated and reloaded so the
            // displayed values reflect it.
            node.Tree.ReevaluateVariablesAndReload();
        }

        public override SafeDebuggerShared.Services.Telemetries.TelemetryAction GetTelemetryAction(WatchContextData context)
        {
            return SafeDebuggerShared.Services.Telemetries.TelemetryAction.MakeObjectID;
        }
    }
}
