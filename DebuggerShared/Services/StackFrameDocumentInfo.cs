using System.IO;
using SolvaVex.CloudDebugger.Protocol;
using SolvaVex.Infrastructure.Common.Services;
using Microsoft.VisualStudio.Debugger.Interop;

namespace DebuggerShared.Services
{
    /// <summary>Where a stack frame stands in source: its file, the span of its current statement.</summary>
    public class StackFrameDocumentInfo
    {
        public StackFrameDocumentInfo(IDebugStackFrame2 frame, string filePath, DebuggerPosition startLocation,
            DebuggerPosition endLocation, string localFilePath, string sourceText)
        {
            Frame = frame;
            FilePath = filePath;
            StartLocation = startLocation;
            EndLocation = endLocation;
            LocalFilePath = localFilePath;
            SourceText = sourceText;
        }

        public IDebugStackFrame2 Frame { get; }

        public string FilePath { get; }

        public DebuggerPosition StartLocation { get; }

        public DebuggerPosition EndLocation { get; }

        /// <summary>The file on this machine that holds the source (the frame's own file when it is local).</summary>
        public string LocalFilePath { get; }

        /// <summary>The source itself when it does not come from a local file, else null.</summary>
        public string SourceText { get; }

        /// <summary>The file the frame's module was built from (<see cref="FilePath"/>).</summary>
        public string OriginalFilePath => FilePath;

        /// <summary>The source of the frame's document: the source held, else the local file's text.</summary>
        public string SourceCode => SourceText ?? (LocalFilePath != null && File.Exists(LocalFilePath) ? File.ReadAllText(LocalFilePath) : null);

        /// <summary>The frame's function and module, as the cloud debugger protocol names them.</summary>
        public StackFrameInfo StackFrameInfo => Frame?.GetFrameInfo().ToStackFrameInfo();
    }
}
