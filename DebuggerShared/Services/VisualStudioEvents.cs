using System;
using System.Collections.Generic;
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
        private static CommandEvents _commandEvents;
        private static SolutionLoadListener _solutionLoadListener;
        private static DebugOutputListener _debugOutputListener;
        private static readonly Dictionary<string, CommandEventsSubscription> _commandSubscriptions = new Dictionary<string, CommandEventsSubscription>();

        private static uint _selectionEventsCookie;

        public static event EventHandler BeginShutdown;

        /// <summary>A document window got the focus.</summary>
        public static event EventHandler<DocumentWindowArgs> DocumentWindowFocused;
        public static event EventHandler<DebuggerEnterBreakModeArgs> DebuggerEnterBreakMode;

        public static event EventHandler<DebugModeChangedEventArgs> DebuggerEnterRunMode;

        public static event EventHandler<DebugModeChangedEventArgs> DebuggerEnterDesignMode;

        /// <summary>Raised whenever the debugger enters another mode (break, run or design).</summary>
        public static event EventHandler<DebugModeChangedEventArgs> DebuggerModeChanged;

        /// <summary>Raised before the debugger leaves its session for design mode (the user stops or restarts debugging).</summary>
        public static event EventHandler<DebugModeChangedEventArgs> PreviewDebuggerEnterDesignMode;

        /// <summary>The caret moved in a C# code editor.</summary>
        public static event EventHandler<CaretPositionEventArgs> CaretPositionChanged;

        public static event EventHandler<DebuggerProcessRelatedEventArgs> DebuggerProcessUnloaded;

        /// <summary>Raised after every command, as any command may add, change or remove breakpoints.</summary>
        public static event EventHandler BreakpointsChanged;

        public static event EventHandler AfterBackgroundSolutionLoadComplete;

        /// <summary>The debugged program or a tracepoint wrote a message to the debug output.</summary>
        public static event EventHandler<DebuggerMessageEventArgs> DebuggerMessage;

        /// <summary>The debugger's current process, thread or stack frame changed.</summary>
        public static event EventHandler DebuggerContextChanged;

        /// <summary>A window (document or tool window) inside Visual Studio got the focus.</summary>
        public static event EventHandler InnerWindowActivated;

        /// <returns>The events of the named command ("Debug.Start"), one subscription per command.</returns>
        public static CommandEventsSubscription GetCommandEventsSubscription(string commandName)
        {
            if (!_commandSubscriptions.TryGetValue(commandName, out CommandEventsSubscription subscription))
            {
                Command command = VisualStudioServices.Dte.Commands.Item(commandName);
                subscription = new CommandEventsSubscription(VisualStudioServices.Dte.Events.get_CommandEvents(command.Guid, command.ID));
                _commandSubscriptions[commandName] = subscription;
            }
            return subscription;
        }

        internal static void Initialize(DTE2 dte)
        {
            _dteEvents = dte.Events.DTEEvents;
            _dteEvents.OnBeginShutdown += OnBeginShutdown;
            var monitorSelection = VisualStudioServices.GetService(typeof(SVsShellMonitorSelection)) as IVsMonitorSelection;
            monitorSelection?.AdviseSelectionEvents(new WindowFrameSelectionEvents(), out _selectionEventsCookie);
            _debuggerEvents = dte.Events.DebuggerEvents;
            _debuggerEvents.OnEnterBreakMode += OnEnterBreakMode;
            _debuggerEvents.OnContextChanged += (process, program, thread, frame) => DebuggerContextChanged?.Invoke(null, System.EventArgs.Empty);
            _debuggerEvents.OnEnterRunMode += reason => DebuggerEnterRunMode?.Invoke(null, new DebugModeChangedEventArgs(dbgDebugMode.dbgRunMode, reason));
            _debuggerEvents.OnEnterDesignMode += reason => DebuggerEnterDesignMode?.Invoke(null, new DebugModeChangedEventArgs(dbgDebugMode.dbgDesignMode, reason));
            _debuggerEvents.OnEnterRunMode += reason => DebuggerModeChanged?.Invoke(null, new DebugModeChangedEventArgs(dbgDebugMode.dbgRunMode, reason));
            _debuggerEvents.OnEnterDesignMode += reason => DebuggerModeChanged?.Invoke(null, new DebugModeChangedEventArgs(dbgDebugMode.dbgDesignMode, reason));
            _commandEvents = dte.Events.CommandEvents;
            _commandEvents.AfterExecute += (guid, id, customIn, customOut) => BreakpointsChanged?.Invoke(null, System.EventArgs.Empty);
            RaisePreviewDesignModeBefore("Debug.StopDebugging", dbgEventReason.dbgEventReasonStopDebugging);
            RaisePreviewDesignModeBefore("Debug.Restart", dbgEventReason.dbgEventReasonStopDebugging);
        }

        /// <summary>Listens to the debugger's own events, which tell which process went away.</summary>
        internal static void InitializeDebugger(IVsDebugger debugger)
        {
            _processDestroyListener = new ProcessDestroyListener();
            debugger.AdviseDebugEventCallback(_processDestroyListener);
            _debugOutputListener = new DebugOutputListener();
            debugger.AdviseDebugEventCallback(_debugOutputListener);
        }

        /// <summary>Listens to the solution's loading, which tells when its projects have all loaded in the background.</summary>
        internal static void InitializeSolution(IVsSolution solution)
        {
            _solutionLoadListener = new SolutionLoadListener();
            solution?.AdviseSolutionEvents(_solutionLoadListener, out _);
        }

        private static void RaisePreviewDesignModeBefore(string commandName, dbgEventReason reason)
        {
            try
            {
                GetCommandEventsSubscription(commandName).BeforeCommandExecuted += (sender, e) =>
                    PreviewDebuggerEnterDesignMode?.Invoke(null, new DebugModeChangedEventArgs(dbgDebugMode.dbgDesignMode, reason));
            }
            catch (ArgumentException)
            {
                // This Visual Studio has no such command.
            }
        }

        /// <summary>Tells that the caret moved (called by the code editors' caret listener).</summary>
        internal static void RaiseCaretPositionChanged(CaretPositionEventArgs e)
        {
            CaretPositionChanged?.Invoke(null, e);
        }

        private static void OnEnterBreakMode(dbgEventReason reason, ref dbgExecutionAction executionAction)
        {
            DebuggerEnterBreakMode?.Invoke(null, new DebuggerEnterBreakModeArgs(reason));
            DebuggerModeChanged?.Invoke(null, new DebugModeChangedEventArgs(dbgDebugMode.dbgBreakMode, reason));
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

        private class DebugOutputListener : IDebugEventCallback2
        {
            public int Event(IDebugEngine2 engine, IDebugProcess2 process, IDebugProgram2 program, IDebugThread2 thread, IDebugEvent2 debugEvent, ref Guid riidEvent, uint attributes)
            {
                if (debugEvent is IDebugOutputStringEvent2 outputEvent && outputEvent.GetString(out string message) == VSConstants.S_OK)
                {
                    uint threadId = 0;
                    thread?.GetThreadId(out threadId);
                    var processId = new AD_PROCESS_ID[1];
                    process?.GetPhysicalProcessId(processId);
                    DebuggerMessage?.Invoke(null, new DebuggerMessageEventArgs(message, threadId, processId[0].dwProcessId));
                }
                return VSConstants.S_OK;
            }
        }

        private class SolutionLoadListener : IVsSolutionEvents, IVsSolutionLoadEvents
        {
            public int OnAfterBackgroundSolutionLoadComplete()
            {
                AfterBackgroundSolutionLoadComplete?.Invoke(null, System.EventArgs.Empty);
                return VSConstants.S_OK;
            }

            public int OnBeforeOpenSolution(string pszSolutionFilename) => VSConstants.S_OK;
            public int OnBeforeBackgroundSolutionLoadBegins() => VSConstants.S_OK;
            public int OnQueryBackgroundLoadProjectBatch(out bool pfShouldDelayLoadToNextIdle) { pfShouldDelayLoadToNextIdle = false; return VSConstants.S_OK; }
            public int OnBeforeLoadProjectBatch(bool fIsBackgroundIdleBatch) => VSConstants.S_OK;
            public int OnAfterLoadProjectBatch(bool fIsBackgroundIdleBatch) => VSConstants.S_OK;
            public int OnAfterOpenProject(IVsHierarchy pHierarchy, int fAdded) => VSConstants.S_OK;
            public int OnQueryCloseProject(IVsHierarchy pHierarchy, int fRemoving, ref int pfCancel) => VSConstants.S_OK;
            public int OnBeforeCloseProject(IVsHierarchy pHierarchy, int fRemoved) => VSConstants.S_OK;
            public int OnAfterLoadProject(IVsHierarchy pStubHierarchy, IVsHierarchy pRealHierarchy) => VSConstants.S_OK;
            public int OnQueryUnloadProject(IVsHierarchy pRealHierarchy, ref int pfCancel) => VSConstants.S_OK;
            public int OnBeforeUnloadProject(IVsHierarchy pRealHierarchy, IVsHierarchy pStubHierarchy) => VSConstants.S_OK;
            public int OnAfterOpenSolution(object pUnkReserved, int fNewSolution) => VSConstants.S_OK;
            public int OnQueryCloseSolution(object pUnkReserved, ref int pfCancel) => VSConstants.S_OK;
            public int OnBeforeCloseSolution(object pUnkReserved) => VSConstants.S_OK;
            public int OnAfterCloseSolution(object pUnkReserved) => VSConstants.S_OK;
        }

        internal static void OnBeginShutdown()
        {
            BeginShutdown?.Invoke(null, System.EventArgs.Empty);
        }

        internal static void OnWindowFrameActivated(IVsWindowFrame frame)
        {
            InnerWindowActivated?.Invoke(null, System.EventArgs.Empty);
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
