using System;
using System.Collections.Generic;

namespace SolvaVex.CloudDebugger.Protocol
{
    public class OzDebuggingSession
    {
        public Guid Id { get; set; }
        public List<OzSnapshot> Snapshots { get; set; }
        public bool PredictEngineExceptionOccured { get; set; }
    }
}
