/*
 * Builds the watch context-menu entry for EditFilterWatchCommand. The entry is labelled
 * "Conditional search" and uses the add-filter icon key. It is the counterpart of the clear-filter
 * entry, and its behavior lies entirely in the injected command.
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
    public class EditFilterMenuItemBuilder : OzCommandMenuItemBuilder<WatchContextData>
    {
        [ImportingConstructor]
        public EditFilterMenuItemBuilder(EditFilterWatchCommand command) : base(command)
        {
        }

        protected override string GetIcon(WatchContextData context)
        {
            return "WatchMenu_AddFilter";
        }

        protected override RichText GetHeader(WatchContextData context)
        {
            return MakeHeader("Conditional search");
        }
    }
}
