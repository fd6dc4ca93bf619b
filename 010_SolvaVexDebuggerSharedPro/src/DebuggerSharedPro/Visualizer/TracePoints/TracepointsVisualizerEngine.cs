using System.ComponentModel.Composition;
using DebuggerShared.Services;

namespace SolvaVex.DebuggerSharedPro.Visualizer.TracePoints
{
    /// <summary>Shows the tracepoints tool window (its messages are the tracepoints manager's view model).</summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class TracepointsVisualizerEngine
    {
        public void Show()
        {
            VisualStudioServices.ToolWindowFactory.GetToolWindow<TracepointsControl>().WindowFrame.Show();
        }
    }
}
