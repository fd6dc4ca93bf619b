using SolvaVex.Infrastructure.Common.Services;
using System.ComponentModel.Composition;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Debugger.Interop;

namespace DebuggerShared.Services
{
    /// <summary>Reads the span of the statement a stack frame is at from the frame's document context.</summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class ExecutionPointRetriever
    {
        public (DebuggerPosition StartLocation, DebuggerPosition EndLocation) GetExecutionPoint(IDebugStackFrame2 frame)
        {
            var begin = new TEXT_POSITION[1];
            var end = new TEXT_POSITION[1];
            if (frame.GetDocumentContext(out IDebugDocumentContext2 context) != VSConstants.S_OK || context == null ||
                context.GetStatementRange(begin, end) != VSConstants.S_OK)
            {
                return (default(DebuggerPosition), default(DebuggerPosition));
            }

            return (new DebuggerPosition((int)begin[0].dwLine + 1, (int)begin[0].dwColumn + 1),
                new DebuggerPosition((int)end[0].dwLine + 1, (int)end[0].dwColumn + 1));
        }
    }
}
