namespace SolvaVex.CloudDebugger.Protocol
{
    public class OzValueWithBool
    {
        public OzValue Value { get; set; }
        public bool? PredicateResult { get; set; }
    }
}
