using System;
using System.Collections.Generic;

namespace SolvaVex.CloudDebugger.Protocol
{
    public class OzSnapshot
    {
        public Guid ID { get; set; }
        public string Title { get; set; }
        public OzDebuggerState InitialState { get; set; }
        public KeyValuePair<StackFrameInfo, string>[] SourceCodeByFilePath { get; set; }
    }
}
