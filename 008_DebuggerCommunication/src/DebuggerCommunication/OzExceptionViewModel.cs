namespace SolvaVex.CloudDebugger.Protocol
{
    public class OzExceptionViewModel
    {
        public OzTextSpan TextSpan { get; set; }
        public string ExceptionType { get; set; }
    }
}
