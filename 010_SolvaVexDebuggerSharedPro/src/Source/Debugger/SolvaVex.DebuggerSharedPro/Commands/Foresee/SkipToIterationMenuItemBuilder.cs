using System.ComponentModel.Composition;
using DebuggerShared.Commands.Menus;
using DebuggerShared.Visualizer.ContextActions;
using SolvaVex.DebuggerSharedPro.Visualizer.ContextMenuProvider.Factory;

namespace SolvaVex.DebuggerSharedPro.Commands.Foresee
{
    /// <summary>
    /// Menu entry for SkipToIterationCommand. The icon key and header are the same for every
    /// context.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export]
    public class SkipToIterationMenuItemBuilder : OzCommandMenuItemBuilder<WatchContextData>
    {
        /// <summary>
        /// Receives the shared command instance exported through MEF.
        /// </summary>
        [ImportingConstructor]
        public SkipToIterationMenuItemBuilder(SkipToIterationCommand command) : base(command)
        {
        }

        protected override string GetIcon(WatchContextData context)
        {
            return "WatchMenu_SkipToItem";
        }

        protected override RichText GetHeader(WatchContextData context)
        {
            return "Run to item";
        }
    }
}
