using System;
using System.Diagnostics;

namespace SolvaVex.Infrastructure
{
    /// <summary>Watches a process while it is alive and calls <see cref="OnProcessExited"/> with its exit code when it ends.</summary>
    public abstract class ProcessExitMonitor : IDisposable
    {
        private readonly Process _process;

        protected ProcessExitMonitor(int processId)
        {
            _process = Process.GetProcessById(processId);
            _process.EnableRaisingEvents = true;
            _process.Exited += OnExited;
        }

        protected abstract void OnProcessExited(uint exitCode);

        /// <summary>The process ended while it was watched.</summary>
        public bool HasExited { get; private set; }

        private void OnExited(object sender, EventArgs e)
        {
            HasExited = true;
            OnProcessExited(unchecked((uint)_process.ExitCode));
        }

        public virtual void Dispose()
        {
            _process.Exited -= OnExited;
            _process.Dispose();
        }
    }
}
