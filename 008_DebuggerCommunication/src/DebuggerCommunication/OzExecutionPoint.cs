namespace SolvaVex.CloudDebugger.Protocol
{
    public class OzExecutionPoint
    {
        public OzTextSpan TextSpan { get; set; }
        public bool IsTopFrameInStack { get; set; }
    }
}
