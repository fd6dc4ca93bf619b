namespace SolvaVex.CloudDebugger.Protocol
{
    public class OzPurpleLine
    {
        public OzTextSpan TextSpan { get; set; }
        public string Error { get; set; }
        public bool IsPartiallyFaulted { get; set; }
        public bool IsCompletelyFaulted { get; set; }
    }
}
