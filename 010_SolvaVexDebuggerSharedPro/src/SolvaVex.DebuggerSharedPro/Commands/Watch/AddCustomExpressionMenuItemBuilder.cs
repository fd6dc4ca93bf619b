/*
 * Builds the watch context-menu entry for adding a custom expression. The injected
 * AddCustomExpressionWatchCommand decides when the entry is enabled and what it does. This builder
 * only supplies the icon key and the header text.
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
    public class AddCustomExpressionMenuItemBuilder : OzCommandMenuItemBuilder<WatchContextData>
    {
        /// <summary>
        /// MEF passes in the shared command instance, and the base class keeps it. The builder adds
        /// no enablement logic of its own.
        /// </summary>
        [ImportingConstructor]
        public AddCustomExpressionMenuItemBuilder(AddCustomExpressionWatchCommand command) : base(command)
        {
        }

        protected override string GetIcon(WatchContextData context)
        {
            return "WatchMenu_AddCustomExpression";
        }

        protected override RichText GetHeader(WatchContextData context)
        {
            return MakeHeader("Add custom expression");
        }
    }
}
