/*
 * Context passed to the exception margin actions. It carries the debugger mode recorded when the
 * caret context was created.
 */
using DebuggerShared.Visualizer.Factory;
using EnvDTE;

namespace SolvaVex.DebuggerSharedPro.ContextActions.Exceptions
{
    public class ExceptionContextData : ContextData
    {
        public ExceptionContextData(SolvaVexContext solvaVexContext) : base(solvaVexContext)
        {
        }

        public dbgDebugMode DebugMode { get; set; }
    }
}
