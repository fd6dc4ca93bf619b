/*
 * Reports how deep the current method is in its own recursion each time the debugger enters break
 * mode. The handler checks the parsed source for calls the method makes to itself. If it finds
 * any, it queues a calculation at application-idle priority that reads managed frames from the
 * stack trace analyzer and counts the run of top frames sharing the top method's metadata token. A
 * depth of 0 is raised when data is missing or the method is not recursive, and each new break
 * aborts a calculation still queued from the previous one.
 */
using System;
using System.ComponentModel.Composition;
using System.Linq;
using System.Windows.Threading;
using DebuggerShared.Roslyn;
using DebuggerShared.Services;
using DebuggerShared.Services.ErrorNotification;
using DebuggerShared.Services.EventArgs;
using DebuggerShared.Visualizer;
using EnvDTE;
using Microsoft.Diagnostics.Runtime;
using SolvaVex.Infrastructure.Common.Services;
using SafeDebuggerShared.Visualizer.Controller;

namespace SolvaVex.DebuggerSharedPro.Services
{
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class RecursionDepthAnalyzer : IStartable
    {
        private readonly DebugController _debugController;
        private readonly StackTraceAnalyzer _stackTraceAnalyzer;
        /// <summary>
        /// Holds the pending idle-time calculation, so the next break can abort it before queueing
        /// another.
        /// </summary>
        private DispatcherOperation _recursionDepthCalculation;
        /// <summary>
        /// Starts with an empty handler, so raising the event never needs a null check.
        /// </summary>
        public event EventHandler<RecursionDepthChangedEventArgs> RecursionDepthChanged = (_, __) => { };
        [ImportingConstructor]
        public RecursionDepthAnalyzer(DebugController debugController, StackTraceAnalyzer stackTraceAnalyzer)
        {
            try
            {
                _debugController = debugController;
                _stackTraceAnalyzer = stackTraceAnalyzer;
                global::DebuggerShared.Services.VisualStudioEvents.DebuggerEnterBreakMode += OnEnterBreakMode;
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

        private void OnEnterBreakMode(object sender, DebuggerEnterBreakModeArgs e)
        {
            DebuggerBreakStateData breakState = _debugController.BreakStateData;
            DebuggerBreakParseData parseData = _debugController.GetUpdatedParseData();

            // Might happen on break
            if (breakState == null || parseData == null || parseData.SemanticModel == null)
            {
                RaiseRecursionDepthChanged(0);
                return;
            }

            // Only handle recursive methods
            var recursiveCalls = parseData.SemanticModel.GetRecursiveCallInvocations(parseData.DebuggedCodeContext as Microsoft.CodeAnalysis.CSharp.Syntax.MethodDeclarationSyntax);
            // A method with no calls to itself gets 0 at once, without reading the stack.
            if (!recursiveCalls.Any())
            {
                RaiseRecursionDepthChanged(0);
                return;
            }

            // Cancel previous calculations
            if (_recursionDepthCalculation != null)
                _recursionDepthCalculation.Abort();

            // Process and thread IDs are copied into locals, so the queued delegate uses this
            // break's values.
            uint pid = breakState.ProcessID;
            uint tid = breakState.Win32ThreadId;

            // CurrentDispatcher belongs to the thread handling the event, and the work runs only
            // once that dispatcher is idle.
            _recursionDepthCalculation = Dispatcher.CurrentDispatcher.InvokeAsync(() => RaiseRecursionDepthChanged(CalculateRecursionDepth(pid, tid)), DispatcherPriority.ApplicationIdle); 
        }

        private int CalculateRecursionDepth(uint processId, ulong win32ThreadId)
        {
            // Can't trust the debug mode in the event argument of VisualStudioEvents.DebuggerEnterBreakMode
            if (VisualStudioServices.DteDebugger.CurrentMode != dbgDebugMode.dbgBreakMode)
            {
                return 0;
            }

            var stackFrames = _stackTraceAnalyzer.GetStackFrames((int) processId, (int) win32ThreadId);
            if (!stackFrames.Any())
            {
                return 0;
            }

            if (stackFrames.First().Method == null)
            {
                return 0;
            }
            var currentMethodToken = stackFrames.First().Method.MetadataToken;

            if (!stackFrames.Any())
            {
                return 0;
            }

            // Counts consecutive top frames in the current method and stops at the first different
            // one; for frames A, A, A, B, A the depth is 3.
            return stackFrames.TakeWhile(f => HasMetadataToken(f, currentMethodToken)).Count();
        }

        private void RaiseRecursionDepthChanged(int depth)
        {
            RecursionDepthChanged(this, new RecursionDepthChangedEventArgs(depth));
        }

        private bool HasMetadataToken(ClrStackFrame frame, uint metadataToken)
        {
            // A frame with no resolved method ends the run.
            return frame.Method != null && frame.Method.MetadataToken == metadataToken;
        }
    }

    public class RecursionDepthChangedEventArgs
    {
        public RecursionDepthChangedEventArgs(int depth)
        {
            Depth = depth;
        }

        public int Depth { get; private set; }
    }
}
