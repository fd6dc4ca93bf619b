// Stand-in for glass2.exe's SolvaVex API: with no debugger there are no snapshots, and a state asked for stays as sent.
using System;
using System.Web.Http;
using Newtonsoft.Json.Linq;

namespace Glass
{
    [RoutePrefix("ozcodeapi/solvavex")]
    public class SolvaVexController : ApiController
    {
        [Route("Session")]
        [HttpGet]
        public object Session() => new { PredictEngineExceptionOccured = false, Snapshots = new object[0] };

        [Route("ResetDebugSession")]
        [HttpPost]
        public (bool, string) ResetDebugSession(Guid sessionId) => (true, string.Empty);

        [Route("GetStateOnSteppedIn")]
        [HttpPost]
        public JToken GetStateOnSteppedIn(string methodIdentifier, int line, int column, [FromBody] JToken debuggerState) =>
            debuggerState;

        [Route("GetStateOnChangedIteration")]
        [HttpPost]
        public JToken GetStateOnChangedIteration(int predictPartId, string newIterationIndex, [FromBody] JToken debuggerState) =>
            debuggerState;
    }
}
