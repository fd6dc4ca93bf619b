/*
 * Narrows the default completion trigger rule for the breakpoint editor. Completion is offered
 * only when the typed input is a trigger character and either the debug controller can evaluate
 * expressions right now or the host is pre-VS14.
 */
using DebuggerShared.Services;
using SolvaVex.Infrastructure.Common.Services;
using SolvaVex.DebuggerSharedPro.UI.CodeEditor;
using SafeDebuggerShared.Visualizer.Controller;
using Microsoft.VisualStudio.Text.Editor;

namespace SolvaVex.DebuggerSharedPro.UI.AddSetterBreakpoints.Editor
{
    public class BreakpointIntellisenseControllerStrategy : DefaultEditorIntellisenseControllerStrategy
    {
        private readonly DebugController _debugController;

        public BreakpointIntellisenseControllerStrategy(DebugController debugController, IVsProperties vsProperties) : base(vsProperties)
        {
            _debugController = debugController;
        }

        public override bool ShouldTriggerCompletion(IntellisenseSessionEventData sessionData, ITextView forTextView)
        {
            // On pre-VS14 hosts the debug check is skipped, so a trigger character alone starts
            // completion. On later hosts, both conditions must hold.
            return (IsInDebugMode || VisualStudioServices.PreVS14) && IsCompletionTriggerCharacter(sessionData);
        }

        private bool IsInDebugMode
        {
            get { return _debugController.CanEvaluateExpressionsNow(); }
        }
    }
}
