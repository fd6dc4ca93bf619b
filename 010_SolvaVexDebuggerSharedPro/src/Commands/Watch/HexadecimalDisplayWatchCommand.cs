/*
 * Provides a checkable "Hexadecimal display" watch menu item that toggles the debugger's
 * hexadecimal display setting. The menu builder reads the command's HexDisplayMode to decide
 * whether to show the check mark. The command flips that setting on the DTE debugger object, then
 * re-evaluates the watch tree so the displayed values take the new format.
 */
using System.ComponentModel.Composition;
using System.Linq;
using Microsoft.VisualStudio.Shell;
using SolvaVex.DebuggerSharedPro.Commands;
using SolvaVex.DebuggerSharedPro.Visualizer.ContextMenuProvider.Factory;
using DebuggerShared;
using DebuggerShared.Commands.Menus;
using static DebuggerShared.Services.VisualStudioServices;
using DebuggerShared.Visualizer.ContextActions;

namespace SolvaVex.DebuggerSharedPro.Commands.Watch
{
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class HexadecimalDisplayMenuItemBuilder : OzCommandMenuItemBuilder<WatchContextData>
    {
        [ImportingConstructor]
        public HexadecimalDisplayMenuItemBuilder(HexadecimalDisplayWatchCommand command) : base(command)
        {
        }

        protected override string GetIcon(WatchContextData context)
        {
            // Returns a null icon key; the item's state is shown through GetIsChecked instead.
            return null;
        }

        protected override RichText GetHeader(WatchContextData context)
        {
            return MenuItemBuilder.MakeHeader("Hexadecimal display");
        }

        protected override bool GetIsChecked(WatchContextData context)
        {
            return ((HexadecimalDisplayWatchCommand)Command).HexDisplayMode;
        }
    }

    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class HexadecimalDisplayWatchCommand : WatchCommand
    {
        /// <summary>
        /// Reads and writes the DTE debugger setting rather than a field, so the value follows
        /// changes made anywhere else that setting is changed.
        /// </summary>
        public bool HexDisplayMode
        {
            get => DteDebugger.HexDisplayMode;
            private set => DteDebugger.HexDisplayMode = value;
        }

        public override SafeDebuggerShared.Services.Telemetries.TelemetryAction GetTelemetryAction(WatchContextData context)
        {
            return SafeDebuggerShared.Services.Telemetries.TelemetryAction.HexadecimalDisplay;
        }

        protected override bool CanExecuteImpl(WatchContextData context)
        {
            // Any selected node enables the toggle, even though the setting it changes is not tied
            // to that selection.
            return context.SelectedNodes.Any();
        }

        protected override void ExecuteImpl(WatchContextData context)
        {
            HexDisplayMode = !HexDisplayMode;

            //  Just changing the property isn't enough, we need to re-evaluate everything
            context.Tree.ReevaluateVariablesAndReload();
        }
    }
}
