// Stand-in for glass2.exe's Glass API: runs processes and methods on the GlassTarget; it has no debugger, so the
// debugger calls answer that (stepping finds BreakLocation.Empty, the state is Detached).
using System;
using System.Diagnostics;
using System.Web.Http;
using SolvaVex.CloudDebugger.Protocol.Glass;
using SolvaVex.GlassTarget.Ipc;

namespace Glass
{
    [RoutePrefix("ozcodeapi/glass")]
    public class GlassController : ApiController
    {
        internal const string NoDebugger = "The Glass stand-in has no debugger";

        [Route("RunProcess")]
        [HttpPost]
        public (bool, string) RunProcess(string debugEngine = null, string executablePath = null, string arguments = null)
        {
            try
            {
                Process.Start(new ProcessStartInfo(executablePath, arguments ?? string.Empty) { UseShellExecute = false });
                return (true, string.Empty);
            }
            catch (Exception e)
            {
                return (false, e.Message);
            }
        }

        [Route("ConnectToTarget")]
        [HttpGet]
        public (bool, string) ConnectToTarget(ushort port, string readyEventName = null)
        {
            try
            {
                TargetConnection.Connect(readyEventName, port);
                return (true, string.Empty);
            }
            catch (Exception e)
            {
                return (false, e.Message);
            }
        }

        [Route("RunMethod")]
        [HttpPost]
        public (bool, string) RunMethod([FromBody] MethodIdentifierDto methodIdentifierDto) =>
            TargetConnection.RunMethod(methodIdentifierDto);

        [Route("WaitForMethodRunResult")]
        [HttpGet]
        public (bool, string) WaitForMethodRunResult() => TargetConnection.WaitForMethodRunResult();

        [Route("LoadSolvaVex")]
        [HttpGet]
        public (bool, string) LoadSolvaVex(string solutionPath = null) => (false, NoDebugger);

        [Route("DebuggerGetState")]
        [HttpGet]
        public DebuggerState DebuggerGetState() => DebuggerState.Detached;

        [Route("DebuggerStepInto")]
        [HttpGet]
        public (bool, string, BreakLocation) DebuggerStepInto() => (false, NoDebugger, BreakLocation.Empty);

        [Route("DebuggerContinue")]
        [Route("WaitForBreak")]
        [Route("WaitForIdle")]
        [Route("SkipToIdle")]
        [HttpGet]
        public (bool, string) NoDebuggerToDrive() => (false, NoDebugger);
    }
}
