// Stand-in for glass2.exe's SolvaVex API: with no debugger there are no snapshots, and resetting
// the session or computing a state is refused.
using System;
using System.Collections.Generic;
using System.Web.Http;
using SolvaVex.CloudDebugger.Protocol;

namespace Glass
{
    [RoutePrefix("ozcodeapi/solvavex")]
    public class SolvaVexController : ApiController
    {
        [Route("Session")]
        [HttpGet]
        public OzDebuggingSession Session() => new OzDebuggingSession { Snapshots = new List<OzSnapshot>() };

        [Route("ResetDebugSession")]
        [HttpPost]
        public (bool, string) ResetDebugSession(Guid sessionId) => (false, GlassController.NoDebugger);

        [Route("GetStateOnSteppedIn")]
        [HttpPost]
        public (bool, string) GetStateOnSteppedIn(string methodIdentifier, int line, int column, [FromBody] OzDebuggerState debuggerState) =>
            (false, GlassController.NoDebugger);

        [Route("GetStateOnChangedIteration")]
        [HttpPost]
        public (bool, string) GetStateOnChangedIteration(int predictPartId, string newIterationIndex, [FromBody] OzDebuggerState debuggerState) =>
            (false, GlassController.NoDebugger);
    }
}
