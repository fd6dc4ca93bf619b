/*
 * Exposes the debugger's current and top-most stack frames through an adapter that Start fetches
 * from VisualStudioServices. Start must run before TopMostVsSdkFrame is read. The _active flag
 * enforces that order and is set only after the adapter has been obtained. If getting the adapter
 * fails, the failure is logged and rethrown as a critical load failure.
 */
using System;
using System.ComponentModel.Composition;
using System.Runtime.InteropServices;
using DebuggerShared.Helpers.Exceptions;
using DebuggerShared.Services;
using DebuggerShared.Services.Debugger;
using ErrorNotification = DebuggerShared.Services.ErrorNotification;
using log4net;
using Microsoft.VisualStudio.Debugger.Interop;
using SolvaVex.Infrastructure.Common.Services;
using SafeDebuggerShared.Visualizer.Controller;

namespace SolvaVex.BootstrapperVisualStudio
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(ICurrentStackFrameFinder))]
    internal class CurrentStackFrameFinder : ICurrentStackFrameFinder, IStartable
    {
        private bool _active;
        private IDebuggerInternalAdapter _debugger;
        public CurrentStackFrameFinder()
        {
        }

        public bool CanWaitForIdle => false;

        /// <summary>
        /// Unlike TopMostVsSdkFrame, this property does not check _active; it passes reads and
        /// writes straight through to the adapter.
        /// </summary>
        public IDebugStackFrame2 CurrentVsSdkFrame
        {
            get => _debugger.CurrentStackFrame;
            set => _debugger.CurrentStackFrame = value;
        }

        public IDebugStackFrame2 TopMostVsSdkFrame
        {
            get
            {
                if (!_active)
                {
                    throw new ApplicationException("Try to call CurrentStackFrameFinder before it initialized");
                }

                try
                {
                    return _debugger.TopMostStackFrame;
                }
                catch (COMException e)
                {
                    // A COM failure while the frame is fetched is logged as a warning and yields
                    // null instead of propagating, so callers must handle a null frame.
                    Logger.SolvaVex.Warn("An error occured while trying to get the top-most stack frame: ", e);
                    return null;
                }
            }
        }

        public void Start()
        {
            try
            {
                _debugger = VisualStudioServices.DebuggerInternal;
            }
            catch (Exception ex)
            {
                SolvaVexCriticalLoadFailureException e = new SolvaVexCriticalLoadFailureException(ex);
                ErrorNotification.ErrorNotificationLogger.LogException(e);
                throw e;
            }
            _active = true;

        }
    }
}
