// Stand-in for glass2.exe's SolvaVex API: with no debugger there are no snapshots, and a state asked for stays as sent.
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
        public (bool, string) ResetDebugSession(Guid sessionId) => (true, string.Empty);

        [Route("GetStateOnSteppedIn")]
        [HttpPost]
        public OzDebuggerState GetStateOnSteppedIn(string methodIdentifier, int line, int column, [FromBody] OzDebuggerState debuggerState) =>
            debuggerState;

        [Route("GetStateOnChangedIteration")]
        [HttpPost]
        public OzDebuggerState GetStateOnChangedIteration(int predictPartId, string newIterationIndex, [FromBody] OzDebuggerState debuggerState) =>
            debuggerState;
    }
}
