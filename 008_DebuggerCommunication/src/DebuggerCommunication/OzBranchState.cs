namespace SolvaVex.CloudDebugger.Protocol
{
    public class OzBranchState
    {
        public OzTextSpan BranchSpan { get; set; }
        public int TotalIterations { get; set; }
        public int PredictPartID { get; set; }
        public int ParentPartID { get; set; }
    }
}
