using SolvaVex.Infrastructure.Common.Services;
using System;
using System.IO;
using DebuggerShared;
using DebuggerShared.Helpers.Exceptions;
using DebuggerShared.Services;
using Microsoft.VisualStudio.Debugger.Interop;
using SolvaVex.BootstrapperVisualStudio;
using Xunit;

namespace SolvaVex.Tests.Core
{
    public class BootstrapperVisualStudioTests
    {
        [Fact]
        public void DocumentInfoOfAFrameGivesItsFileAndCurrentStatementCountedFromOne()
        {
            var file = Path.Combine(Path.GetTempPath(), "frame-" + Guid.NewGuid().ToString("N") + ".cs");
            File.WriteAllText(file, "class C\n{\n    void M()\n    {\n        var x = Compute(1);\n    }\n}\n");
            var provider = new SolvaVexStackFrameDocumentInfoProvider(new ExecutionPointRetriever());
            try
            {
                var frame = new FakeStackFrame(file, new TEXT_POSITION { dwLine = 4, dwColumn = 8 }, new TEXT_POSITION { dwLine = 4, dwColumn = 27 });

                var info = provider.GetDocumentInfo(frame);

                Assert.Same(frame, info.Frame);
                Assert.Equal(file, info.FilePath);
                Assert.Equal(file, info.LocalFilePath);
                Assert.Equal(new DebuggerPosition(5, 9), info.StartLocation);
                Assert.Equal(new DebuggerPosition(5, 28), info.EndLocation);
            }
            finally
            {
                File.Delete(file);
            }

            // the source is not on this machine
            Assert.Null(provider.GetDocumentInfo(new FakeStackFrame(file, new TEXT_POSITION(), new TEXT_POSITION())));
        }

        [Fact]
        public void CurrentStackFrameFinderAnswersOnlyOnceStartedAndFailsToStartWithoutTheDebugger()
        {
            var finder = new CurrentStackFrameFinder();

            Assert.Throws<ApplicationException>(() => finder.TopMostVsSdkFrame);
            // outside Visual Studio there is no debugger service to adapt
            Assert.Throws<SolvaVexCriticalLoadFailureException>(() => finder.Start());
            Assert.Throws<ApplicationException>(() => finder.TopMostVsSdkFrame);
        }
    }
}
