namespace SolvaVex.CloudDebugger.Protocol
{
    public class OzCompilationError
    {
        public string Message { get; set; }
        public OzTextSpan TextSpan { get; set; }
    }
}
