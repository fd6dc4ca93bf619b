/*
 * Builds the watch context-menu entry that clears a collection filter. It pairs the injected
 * ClearFilterWatchCommand with the header "Clear Filter" and an icon key. The command alone
 * decides when the entry is enabled.
 */
using System.ComponentModel.Composition;
using DebuggerShared.Commands;
using DebuggerShared.Commands.Menus;
using DebuggerShared.Visualizer.ContextActions;
using DebuggerShared.Visualizer.Factory;
using SolvaVex.DebuggerSharedPro.Visualizer.ContextMenuProvider.Factory;

namespace SolvaVex.DebuggerSharedPro.Commands.Watch
{
    [Export, PartCreationPolicy(CreationPolicy.Shared)]
    public class ClearFilterMenuItemBuilder : OzCommandMenuItemBuilder<WatchContextData>
    {
        [ImportingConstructor]
        public ClearFilterMenuItemBuilder(ClearFilterWatchCommand command) : base(command)
        {
        }

        /// <summary>
        /// This returns a resource key rather than an image. The base class turns the key into the
        /// displayed icon.
        /// </summary>
        protected override string GetIcon(WatchContextData context)
        {
            return "WatchMenu_RemoveFilter";
        }

        protected override RichText GetHeader(WatchContextData context)
        {
            return MakeHeader("Clear Filter");
        }
    }
}
