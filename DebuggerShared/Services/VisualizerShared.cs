using DebuggerShared.Visualizer.DataTip_replacement;
using SafeDebuggerShared.Visualizer.Controller;

namespace DebuggerShared.Services
{
    /// <summary>The visualizer's shared services, for code that MEF does not build.</summary>
    public static class VisualizerShared
    {
        /// <summary>The debugger's state (break data, whether expressions can be evaluated now); null outside Visual Studio.</summary>
        public static DebugController DebugController => VisualStudioServices.ComponentModel?.GetService<DebugController>();

        /// <summary>The data tip provider (SolvaVex's data tip in place of Visual Studio's).</summary>
        public static IDataTipProvider GetDataTipProvider() => VisualStudioServices.ComponentModel.GetService<DataTipProviderFactory>().GetDataTipProvider();
    }
}
