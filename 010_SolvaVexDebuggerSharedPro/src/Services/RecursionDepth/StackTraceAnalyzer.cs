/*
 * Keeps one ClrMD runtime per debugged process so that the managed stack frames of a thread can be
 * read on request. On a break state change it attaches passively the first time a process is seen
 * and marks every cached runtime as stale. GetStackFrames flushes the runtimes once before
 * reading, so the frames match the current stop. A runtime is disposed and dropped when its
 * process unloads.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using DebuggerShared.Services;
using DebuggerShared.Services.ErrorNotification;
using DebuggerShared.Visualizer;
using Microsoft.Diagnostics.Runtime;
using SolvaVex.Infrastructure.Common.Extensions;
using SolvaVex.Infrastructure.Common.Services;
using SolvaVex.Infrastructure.ExtensionMethods;
using SafeDebuggerShared.Visualizer.Controller;

namespace SolvaVex.DebuggerSharedPro.Services
{
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class StackTraceAnalyzer : IStartable
    {
        private const int timeout = 1000;
        private readonly Dictionary<int, ClrRuntime> _processes;
        private bool _needsFlush;

        [ImportingConstructor]
        public StackTraceAnalyzer(DebugController debugController)
        {
            // Errors while wiring events are logged instead of thrown, so MEF composition still
            // completes.
            try
            {
                _processes = new Dictionary<int, ClrRuntime>();
                debugController.BreakStateChanged += OnBreakStateChanged;
                VisualStudioEvents.DebuggerProcessUnloaded += OnDebuggerProcessUnloaded;
            }
            catch (Exception e)
            {
                ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI("Error in MEF ctor", e, WarnOrErrorLevel.ShowUI);
            }
        }

        public void Start()
        {
        }

        public bool CanWaitForIdle => false;
        
        public IList<ClrStackFrame> GetStackFrames(int pid, int tid)
        {
            // A process that never had a break state change yields an empty array, not null.
            if (!_processes.ContainsKey(pid))
            {
                return new ClrStackFrame[0];
            }

            var runtime = _processes[pid];
            FlushAll();
            // Both thread IDs are compared as long values.
            ClrThread thread = runtime.Threads.FirstOrDefault(t => (long)t.OSThreadId == tid);

            // Can be null while debugging process (not at breakpoint) or after detaching
            if(thread == null)
            {
                return new ClrStackFrame[0];
            }

            return thread.StackTrace;
        }
        
        private void OnBreakStateChanged(object sender, DebuggerBreakStateData breakStateData)
        {
            _needsFlush = true;

            var pid = (int) breakStateData.ProcessID;

            // Later breaks in a process that is already attached skip attaching; the flush flag
            // makes the next read refresh the runtime.
            if (_processes.ContainsKey(pid))
            {
                return;
            }

            // A passive attach reads the process without suspending it, so it can run alongside
            // the active debugger; the first CLR found in the process is used.
            var dataTarget = DataTarget.AttachToProcess(pid, timeout, AttachFlag.Passive);
            _processes[pid] = dataTarget.ClrVersions[0].CreateRuntime();
        }

        private void OnDebuggerProcessUnloaded(object sender, global::DebuggerShared.Services.EventArgs.DebuggerProcessRelatedEventArgs e)
        {
            // Disposing the data target releases the attach; the entry is removed even when no
            // runtime was cached.
            if (_processes.TryGetValue((int)e.Process.GetProcessID(), out var runtime)) runtime.DataTarget.Dispose();
            _processes.Remove((int)e.Process.GetProcessID());
        }
        
        private void FlushAll()
        {
            if (_needsFlush)
            {
                // The flag is cleared before flushing, so each break state change causes at most
                // one flush of all runtimes.
                _needsFlush = false;
                _processes.Values.ForEach(rt => rt.Flush());
            }
        }
    }

}
