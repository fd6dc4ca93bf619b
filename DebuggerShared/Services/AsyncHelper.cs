using Microsoft.VisualStudio.Threading;

namespace DebuggerShared.Services
{
    /// <summary>Holds the host's joinable task factory, through which SolvaVex's code switches to the UI thread.</summary>
    public static class AsyncHelper
    {
        public static JoinableTaskFactory TaskFactory { get; private set; }

        public static void SetTaskFactory(JoinableTaskFactory taskFactory)
        {
            TaskFactory = taskFactory;
        }
    }
}
