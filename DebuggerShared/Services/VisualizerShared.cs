using SafeDebuggerShared.Visualizer.Controller;

namespace DebuggerShared.Services
{
    /// <summary>The visualizer's shared services, for code that MEF does not build.</summary>
    public static class VisualizerShared
    {
        /// <summary>The debugger's state (break data, whether expressions can be evaluated now); null outside Visual Studio.</summary>
        public static DebugController DebugController => VisualStudioServices.ComponentModel?.GetService<DebugController>();
    }
}
