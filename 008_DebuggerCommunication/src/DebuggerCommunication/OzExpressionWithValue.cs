namespace SolvaVex.CloudDebugger.Protocol
{
    public class OzExpressionWithValue
    {
        public OzTextSpan TextSpan { get; set; }
        public OzValue Value { get; set; }
        public OzAdornmentPosition AdornmentPosition { get; set; }
    }
}
