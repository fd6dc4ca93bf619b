using System.ComponentModel.Composition;
using EnvDTE;

namespace DebuggerShared.Visualizer
{
    /// <summary>
    /// A feature that shows something while the debugger is stopped; the VisualizationManager tells each of them
    /// (found through MEF) when the debugger breaks, runs or stops, and when the code changes.
    /// </summary>
    [InheritedExport]
    public interface IVisualizationController
    {
        void OnBreakStateChanged(DebuggerBreakStateData newState);

        void OnEnterRunMode(dbgEventReason reason);

        void OnEnterDesignMode(dbgEventReason reason);

        /// <summary>The text of <paramref name="filePath"/> changed (called at once).</summary>
        void OnBufferChanged(string filePath);

        /// <summary>Called once the text stopped changing for a while.</summary>
        void OnBufferChangedDelayed();
    }
}
