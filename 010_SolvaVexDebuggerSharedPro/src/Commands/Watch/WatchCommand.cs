/*
 * Base for watch commands; it fixes their context type to WatchContextData.
 */
using DebuggerShared.Commands;
using SolvaVex.DebuggerSharedPro.Visualizer.ContextMenuProvider.Factory;

namespace SolvaVex.DebuggerSharedPro.Commands.Watch
{
    public abstract class WatchCommand : OzCommand<WatchContextData>
    {
    }
}
