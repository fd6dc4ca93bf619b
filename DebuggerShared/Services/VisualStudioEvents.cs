using System;
using DebuggerShared.Services.EventArgs;
using EnvDTE;
using EnvDTE80;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Debugger.Interop;
using Microsoft.VisualStudio.Shell.Interop;

namespace DebuggerShared.Services
{
    /// <summary>Visual Studio's events, raised from the DTE's event objects.</summary>
    public static class VisualStudioEvents
    {
        // The DTE raises events only while its event objects are referenced.
        private static DTEEvents _dteEvents;
        private static DebuggerEvents _debuggerEvents;
        private static ProcessDestroyListener _processDestroyListener;

        private static uint _selectionEventsCookie;

        public static event EventHandler BeginShutdown;

        /// <summary>A document window got the focus.</summary>
        public static event EventHandler<DocumentWindowArgs> DocumentWindowFocused;
        public static event EventHandler<DebuggerEnterBreakModeArgs> DebuggerEnterBreakMode;

        public static event EventHandler<DebugModeChangedEventArgs> DebuggerEnterRunMode;

        public static event EventHandler<DebugModeChangedEventArgs> DebuggerEnterDesignMode;

        public static event EventHandler<DebuggerProcessRelatedEventArgs> DebuggerProcessUnloaded;

        internal static void Initialize(DTE2 dte)
        {
            _dteEvents = dte.Events.DTEEvents;
            _dteEvents.OnBeginShutdown += OnBeginShutdown;
            var monitorSelection = Microsoft.VisualStudio.Shell.Package.GetGlobalService(typeof(SVsShellMonitorSelection)) as IVsMonitorSelection;
            monitorSelection?.AdviseSelectionEvents(new WindowFrameSelectionEvents(), out _selectionEventsCookie);
            _debuggerEvents = dte.Events.DebuggerEvents;
            _debuggerEvents.OnEnterBreakMode += OnEnterBreakMode;
            _debuggerEvents.OnEnterRunMode += reason => DebuggerEnterRunMode?.Invoke(null, new DebugModeChangedEventArgs(dbgDebugMode.dbgRunMode, reason));
            _debuggerEvents.OnEnterDesignMode += reason => DebuggerEnterDesignMode?.Invoke(null, new DebugModeChangedEventArgs(dbgDebugMode.dbgDesignMode, reason));
        }

        /// <summary>Listens to the debugger's own events, which tell which process went away.</summary>
        internal static void InitializeDebugger(IVsDebugger debugger)
        {
            _processDestroyListener = new ProcessDestroyListener();
            debugger.AdviseDebugEventCallback(_processDestroyListener);
        }

        private static void OnEnterBreakMode(dbgEventReason reason, ref dbgExecutionAction executionAction)
        {
            DebuggerEnterBreakMode?.Invoke(null, new DebuggerEnterBreakModeArgs(reason));
        }

        private class ProcessDestroyListener : IDebugEventCallback2
        {
            public int Event(IDebugEngine2 engine, IDebugProcess2 process, IDebugProgram2 program, IDebugThread2 thread, IDebugEvent2 debugEvent, ref Guid riidEvent, uint attributes)
            {
                if (debugEvent is IDebugProcessDestroyEvent2 && process != null)
                {
                    DebuggerProcessUnloaded?.Invoke(null, new DebuggerProcessRelatedEventArgs(process));
                }
                return VSConstants.S_OK;
            }
        }

        internal static void OnBeginShutdown()
        {
            BeginShutdown?.Invoke(null, System.EventArgs.Empty);
        }

        internal static void OnWindowFrameActivated(IVsWindowFrame frame)
        {
            if (frame.GetProperty((int)__VSFPROPID.VSFPROPID_Type, out object type) == VSConstants.S_OK &&
                type is int frameType && frameType == (int)__WindowFrameTypeFlags.WINDOWFRAMETYPE_Document)
            {
                DocumentWindowFocused?.Invoke(null, new DocumentWindowArgs(frame));
            }
        }

        /// <summary>Hears the shell's selection events; the active window frame changing is a window getting the focus.</summary>
        private class WindowFrameSelectionEvents : IVsSelectionEvents
        {
            public int OnSelectionChanged(IVsHierarchy pHierOld, uint itemidOld, IVsMultiItemSelect pMISOld, ISelectionContainer pSCOld,
                IVsHierarchy pHierNew, uint itemidNew, IVsMultiItemSelect pMISNew, ISelectionContainer pSCNew)
            {
                return VSConstants.S_OK;
            }

            public int OnElementValueChanged(uint elementid, object varValueOld, object varValueNew)
            {
                var frame = varValueNew as IVsWindowFrame;
                if (elementid == (uint)VSConstants.VSSELELEMID.SEID_WindowFrame && frame != null)
                {
                    OnWindowFrameActivated(frame);
                }
                return VSConstants.S_OK;
            }

            public int OnCmdUIContextChanged(uint dwCmdUICookie, int fActive)
            {
                return VSConstants.S_OK;
            }
        }
    }
}
