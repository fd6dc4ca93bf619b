namespace SolvaVex.CloudDebugger.Protocol
{
    public class OzTextSpan
    {
        public OzTextPosition Start { get; set; }
        public OzTextPosition End { get; set; }
    }
}
