namespace SolvaVex.CloudDebugger.Protocol
{
    public class OzBranchValues
    {
        public OzValueWithBool[] Values { get; set; }
        public bool HasBooleanValues { get; set; }
    }
}
