using System;
using System.Collections.Generic;
using DebuggerShared.Services;
using DebuggerShared.Services.EventArgs;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Debugger.Interop;
using Moq;
using SolvaVex.Tests.Breakpoints;
using Xunit;
using VisualStudioServices = DebuggerShared.Services.VisualStudioServices;

namespace SolvaVex.Tests.Tracepoints
{
    [Collection("Visual Studio services")]
    public class DebuggerMessageTests
    {
        [Fact]
        public void WhatTheDebuggedProgramWritesToTheDebugOutputReachesListenersWithItsThreadAndProcess()
        {
            var visualStudio = new FakeVisualStudio();
            var callbacks = new List<IDebugEventCallback2>();
            visualStudio.ShellDebugger.Setup(d => d.AdviseDebugEventCallback(It.IsAny<object>()))
                .Callback<object>(callback => callbacks.Add((IDebugEventCallback2)callback)).Returns(VSConstants.S_OK);
            VisualStudioServices.Initialize(visualStudio);

            string text = "[SolvaVex tracepoint 3] x is 4\n";
            var output = new Mock<IDebugOutputStringEvent2>();
            IDebugEvent2 outputEvent = output.As<IDebugEvent2>().Object;
            output.Setup(e => e.GetString(out text)).Returns(VSConstants.S_OK);
            uint threadId = 12;
            var thread = new Mock<IDebugThread2>();
            thread.Setup(t => t.GetThreadId(out threadId)).Returns(VSConstants.S_OK);
            var process = new Mock<IDebugProcess2>();
            process.Setup(p => p.GetPhysicalProcessId(It.IsAny<AD_PROCESS_ID[]>()))
                .Callback<AD_PROCESS_ID[]>(id => id[0].dwProcessId = 345).Returns(VSConstants.S_OK);
            var heard = new List<DebuggerMessageEventArgs>();
            EventHandler<DebuggerMessageEventArgs> listener = (sender, e) => heard.Add(e);
            VisualStudioEvents.DebuggerMessage += listener;
            try
            {
                Guid eventId = typeof(IDebugOutputStringEvent2).GUID;
                foreach (IDebugEventCallback2 callback in callbacks)
                {
                    callback.Event(null, process.Object, null, thread.Object, outputEvent, ref eventId, 0);
                    callback.Event(null, process.Object, null, thread.Object, new Mock<IDebugEvent2>().Object, ref eventId, 0);
                }
            }
            finally
            {
                VisualStudioEvents.DebuggerMessage -= listener;
            }

            DebuggerMessageEventArgs message = Assert.Single(heard);
            Assert.Equal(text, message.Message);
            Assert.Equal(12u, message.ThreadId);
            Assert.Equal(345u, message.ProcessId);
        }
    }
}
