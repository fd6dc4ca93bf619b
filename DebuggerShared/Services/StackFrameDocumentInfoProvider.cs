using System.Collections.Generic;
using System.ComponentModel.Composition;
using Microsoft.VisualStudio.Debugger.Interop;
using SolvaVex.CloudDebugger.Protocol;

namespace DebuggerShared.Services
{
    /// <summary>
    /// Finds a frame's document through the host's provider (<see cref="IStackFrameDocumentInfoProviderSpecific"/>) and
    /// remembers the local file of each frame found (by function and module), so that a frame described in a shared
    /// state is found again.
    /// </summary>
    [Export(typeof(IStackFrameDocumentInfoProvider))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class StackFrameDocumentInfoProvider : IStackFrameDocumentInfoProvider
    {
        private readonly IStackFrameDocumentInfoProviderSpecific _specificProvider;
        private readonly Dictionary<(string, string), string> _localFilePaths = new Dictionary<(string, string), string>();

        [ImportingConstructor]
        public StackFrameDocumentInfoProvider(IStackFrameDocumentInfoProviderSpecific specificProvider)
        {
            _specificProvider = specificProvider;
        }

        public StackFrameDocumentInfo GetDocumentInfo(IDebugStackFrame2 frame)
        {
            StackFrameDocumentInfo info = _specificProvider.GetDocumentInfo(frame);
            StackFrameInfo frameInfo = info?.StackFrameInfo;
            if (frameInfo != null)
            {
                _localFilePaths[(frameInfo.FunctionName, frameInfo.ModuleName)] = info.LocalFilePath;
            }
            return info;
        }

        public string DocumentLocalFilePath(StackFrameInfo frameInfo)
        {
            return frameInfo != null && _localFilePaths.TryGetValue((frameInfo.FunctionName, frameInfo.ModuleName), out string path) ? path : null;
        }
    }
}
