/*
 * Hands Visual Studio's joinable task factory to AsyncHelper when started, as a startable
 * component that does not wait for idle.
 */
using DebuggerShared.Services;
using Microsoft.VisualStudio.Shell;
using SolvaVex.Infrastructure.Common;
using SolvaVex.Infrastructure.Common.Services;

namespace SolvaVex.BootstrapperVisualStudio
{
    internal class AsyncHelperInitializer : IStartable
    {
        public bool CanWaitForIdle => false;

        public void Start()
        {
            AsyncHelper.SetTaskFactory(ThreadHelper.JoinableTaskFactory);
        }
    }
}
