namespace SolvaVex.CloudDebugger.Protocol
{
    public class OzValueWithSpan : OzValue
    {
        public OzTextSpan Span { get; set; }
    }
}
