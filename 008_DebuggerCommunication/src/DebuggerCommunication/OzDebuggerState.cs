using System;

namespace SolvaVex.CloudDebugger.Protocol
{
    public class OzDebuggerState
    {
        public Guid RequestID { get; set; }
        public string Title { get; set; }
        public OzDebuggedMethod[] DebuggedMethods { get; set; }
        public OzRelatedTextSpansGroup[] ParametersAcrossMarginsGroups { get; set; }
        public bool ShowValuesEverywhere { get; set; }
        public int InstrumentationMillis { get; set; }
        public int PredictMillis { get; set; }
        public int GetValuesMillis { get; set; }
    }
}
