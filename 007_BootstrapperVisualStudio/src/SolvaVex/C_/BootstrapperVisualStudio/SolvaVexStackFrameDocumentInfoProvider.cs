/*
 * Builds document info for a Visual Studio stack frame. It pairs the frame's source file path with
 * the start and end locations of the execution point that ExecutionPointRetriever reports for that
 * frame.
 */
using DebuggerShared.Services;
using Microsoft.VisualStudio.Debugger.Interop;
using SolvaVex.Infrastructure.Common;
using SolvaVex.Infrastructure.Common.Extensions;
using SolvaVex.Infrastructure.Common.Services;
using System.ComponentModel.Composition;
using System.IO;

namespace SolvaVex.BootstrapperVisualStudio
{
    [Export(typeof(IStackFrameDocumentInfoProviderSpecific))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class SolvaVexStackFrameDocumentInfoProvider : StackFrameDocumentInfoProviderSpecific
    {
        private readonly ExecutionPointRetriever _executionPointRetriever;


        public SolvaVexDebuggerMode SupportedModes { get; } = SolvaVexDebuggerMode.VisualStudio;

        [ImportingConstructor]
        public SolvaVexStackFrameDocumentInfoProvider(ExecutionPointRetriever executionPointRetriever)
        {
            _executionPointRetriever = executionPointRetriever;
        }

        public override StackFrameDocumentInfo GetDocumentInfo(IDebugStackFrame2 frame)
        {
            var filePath = frame.GetDocumentFilePath();
            var pos = _executionPointRetriever.GetExecutionPoint(frame);
            // A frame whose path does not name an existing file yields null, so callers get no
            // document info rather than info pointing at a missing file.
            if (!File.Exists(filePath))
            {
                return null;
            }

            // The same path is passed for both path parameters, and the last argument is left
            // null.
            return new StackFrameDocumentInfo(
                frame,
                filePath,
                pos.StartLocation,
                pos.EndLocation,
                filePath,
                null
            );
        }
    }
}
