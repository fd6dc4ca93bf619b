/*
 * The choices from the timeout-abort window: OK or add an attribute.
 */
namespace SolvaVex.DebuggerSharedPro.Visualizer.Dialogs.TimeoutAbort
{
    public enum TimeoutAbortWindowResult
    {
        OK,
        AddAttribute
    }
}
