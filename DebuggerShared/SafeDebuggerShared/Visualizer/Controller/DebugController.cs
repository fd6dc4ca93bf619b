using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using DebuggerShared.Services;
using DebuggerShared.Services.ErrorNotification;
using DebuggerShared.Services.EventArgs;
using DebuggerShared.Visualizer;
using EnvDTE;
using Microsoft.CodeAnalysis;
using VSConstants = Microsoft.VisualStudio.VSConstants;
using Microsoft.VisualStudio.Debugger.Interop;
using SolvaVex.CloudDebugger.Protocol;
using SolvaVex.Infrastructure.Common;
using SolvaVex.Infrastructure.Common.Services;

namespace SafeDebuggerShared.Visualizer.Controller
{
    /// <summary>
    /// The debugger's state as SolvaVex's features see it: where it broke, the parsed code there (computed once per
    /// break), and its run and design mode changes.
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class DebugController : IStartable
    {
        private readonly ICurrentStackFrameFinder _stackFrameFinder;
        private readonly IStackFrameDocumentInfoProviderSpecific _documentInfoProvider;
        private readonly IRoslynServices _roslynServices;
        private DebuggerBreakParseData _parseData;

        [ImportingConstructor]
        public DebugController(ICurrentStackFrameFinder stackFrameFinder, IStackFrameDocumentInfoProviderSpecific documentInfoProvider, IRoslynServices roslynServices)
        {
            _stackFrameFinder = stackFrameFinder;
            _documentInfoProvider = documentInfoProvider;
            _roslynServices = roslynServices;
        }

        public event EventHandler<DebuggerBreakStateData> BreakStateChanged;

        public event EventHandler<DebugModeChangedEventArgs> EnterRunMode;

        public event EventHandler<DebugModeChangedEventArgs> EnterDesignMode;

        /// <summary>Where the debugger broke; null while the debugged process runs or nothing is debugged.</summary>
        public DebuggerBreakStateData BreakStateData { get; private set; }

        public dbgDebugMode CurrentDebuggerMode => VisualStudioServices.DteDebugger.CurrentMode;

        /// <summary>What the debugged program runs on, read once per debug session when first asked.</summary>
        public Lazy<DebugSessionInfo> SessionInfo { get; private set; } = new Lazy<DebugSessionInfo>(DebugSessionInfo.ReadFromDebugger);

        public bool CanWaitForIdle => false;

        public void Start()
        {
            VisualStudioEvents.DebuggerEnterBreakMode += OnEnterBreakMode;
            VisualStudioEvents.DebuggerEnterRunMode += OnEnterRunMode;
            VisualStudioEvents.DebuggerEnterDesignMode += OnEnterDesignMode;
        }

        /// <summary>Expressions can be evaluated while the debugger is broken in a frame.</summary>
        public bool CanEvaluateExpressionsNow()
        {
            return CurrentDebuggerMode == dbgDebugMode.dbgBreakMode && VisualStudioServices.DteDebugger.CurrentStackFrame != null;
        }

        /// <summary>The frames of the thread the debugger broke in, innermost first, each with its function and module;
        /// none outside break mode.</summary>
        public IEnumerable<Tuple<IDebugStackFrame2, StackFrameInfo>> GetCurrentThreadStackTrace()
        {
            IDebugThread2 thread = GetCurrentThread();
            if (thread == null || thread.EnumFrameInfo(enum_FRAMEINFO_FLAGS.FIF_FRAME | enum_FRAMEINFO_FLAGS.FIF_FUNCNAME | enum_FRAMEINFO_FLAGS.FIF_MODULE,
                    10, out IEnumDebugFrameInfo2 frames) != VSConstants.S_OK)
            {
                yield break;
            }
            var frameInfo = new FRAMEINFO[1];
            uint fetched = 0;
            while (frames.Next(1, frameInfo, ref fetched) == VSConstants.S_OK && fetched == 1)
            {
                yield return Tuple.Create(frameInfo[0].m_pFrame, frameInfo[0].ToStackFrameInfo());
            }
        }

        /// <summary>The debugged program the debugger broke in, with its modules; null outside break mode.</summary>
        public DebuggedProcess GetCurrentProcess()
        {
            IDebugThread2 thread = GetCurrentThread();
            return thread != null && thread.GetProgram(out IDebugProgram2 program) == VSConstants.S_OK ? new DebuggedProcess(program) : null;
        }

        private IDebugThread2 GetCurrentThread()
        {
            IDebugStackFrame2 frame = _stackFrameFinder.CurrentVsSdkFrame ?? BreakStateData?.VsStackFrame;
            return frame != null && frame.GetThread(out IDebugThread2 thread) == VSConstants.S_OK ? thread : null;
        }

        /// <summary>The parsed code of the current frame (parsed again after the user switched frames); null outside break mode.</summary>
        public DebuggerBreakParseData GetUpdatedParseData()
        {
            if (BreakStateData == null)
            {
                return null;
            }
            StackFrameDocumentInfo document = _documentInfoProvider.GetDocumentInfo(_stackFrameFinder.CurrentVsSdkFrame ?? BreakStateData.VsStackFrame);
            if (document == null || string.IsNullOrEmpty(document.LocalFilePath))
            {
                return null;
            }
            if (_parseData == null || _parseData.ParsedFilePath != document.LocalFilePath || _parseData.DebuggerLocation != document.StartLocation)
            {
                SyntaxTree tree = _roslynServices.ParseCodeFromFile(document.LocalFilePath);
                _parseData = new DebuggerBreakParseData(document.LocalFilePath, tree, _roslynServices.GetSemanticModel(tree), document.StartLocation);
            }
            return _parseData;
        }

        private void OnEnterBreakMode(object sender, DebuggerEnterBreakModeArgs e)
        {
            try
            {
                Debugger debugger = VisualStudioServices.DteDebugger;
                var frame = _stackFrameFinder.TopMostVsSdkFrame;
                string fileName = frame != null ? _documentInfoProvider.GetDocumentInfo(frame)?.LocalFilePath : null;
                _parseData = null;
                BreakStateData = new DebuggerBreakStateData((uint)debugger.CurrentProcess.ProcessID, (uint)debugger.CurrentThread.ID, frame, fileName, GetUpdatedParseData);
                BreakStateChanged?.Invoke(this, BreakStateData);
            }
            catch (Exception exception)
            {
                ErrorNotificationLogger.LogException(exception);
            }
        }

        /// <summary>
        /// Makes the most nested frame of the current thread that has source code (user code, not a library the debugged
        /// program calls) the debugger's current frame.
        /// </summary>
        public void GoToMostNestedUserCodeStackFrame()
        {
            Thread thread = VisualStudioServices.DteDebugger.CurrentThread;
            if (thread == null)
            {
                return;
            }
            foreach (StackFrame frame in thread.StackFrames)
            {
                if (frame is EnvDTE90a.StackFrame2 frameWithSource && !string.IsNullOrEmpty(frameWithSource.FileName) && System.IO.File.Exists(frameWithSource.FileName))
                {
                    VisualStudioServices.DteDebugger.CurrentStackFrame = frame;
                    return;
                }
            }
        }

        private void OnEnterRunMode(object sender, DebugModeChangedEventArgs e)
        {
            BreakStateData = null;
            _parseData = null;
            EnterRunMode?.Invoke(this, e);
        }

        private void OnEnterDesignMode(object sender, DebugModeChangedEventArgs e)
        {
            BreakStateData = null;
            _parseData = null;
            SessionInfo = new Lazy<DebugSessionInfo>(DebugSessionInfo.ReadFromDebugger);
            EnterDesignMode?.Invoke(this, e);
        }
    }
}
