/*
 * Builds the context-menu entry for CopyExpressionWatchCommand. It shares the copy icon with the
 * other copy entries and is told apart by its header, "Copy expression". Unlike the full-row copy
 * entry, it shows no shortcut text.
 */
#region Using Directives

using System.ComponentModel.Composition;
using DebuggerShared.Commands;
using DebuggerShared.Commands.Menus;
using DebuggerShared.Extension_Methods;
using DebuggerShared.Visualizer.ContextActions;
using DebuggerShared.Visualizer.Factory;
using SolvaVex.DebuggerSharedPro.Visualizer.ContextMenuProvider.Factory;

#endregion

namespace SolvaVex.DebuggerSharedPro.Commands.Watch
{
    [Export, PartCreationPolicy(CreationPolicy.Shared)]
    public class WatchCopyExpressionMenuItemBuilder : OzCommandMenuItemBuilder<WatchContextData>
    {
        [ImportingConstructor]
        public WatchCopyExpressionMenuItemBuilder(CopyExpressionWatchCommand command) : base(command)
        {
        }

        protected override string GetIcon(WatchContextData context)
        {
            return nameof(Icons.Copy);
        }

        protected override RichText GetHeader(WatchContextData context)
        {
            return MakeHeader("Copy expression");
        }
    }
}
