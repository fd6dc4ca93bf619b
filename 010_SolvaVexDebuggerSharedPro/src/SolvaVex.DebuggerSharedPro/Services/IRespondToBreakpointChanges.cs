/*
 * Receives notifications when a breakpoint is added, deleted, updated or moved, and exposes a Tag
 * string.
 */
namespace SolvaVex.DebuggerSharedPro.Services
{
    public interface IRespondToBreakpointChanges
    {
        string Tag { get; }

        void OnBreakpointAdded(DebuggerBreakpointInfo bp);
        void OnBreakpointDeleted(DebuggerBreakpointInfo bp);
        void OnBreakpointUpdated(DebuggerBreakpointInfo bp);
        void OnBreakpointLocationChanged(DebuggerBreakpointInfo bp);
    }
}
