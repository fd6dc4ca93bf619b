namespace SolvaVex.CloudDebugger.Protocol
{
    public class OzLoopState
    {
        public OzTextSpan LoopSpan { get; set; }
        public int PredictPartID { get; set; }
        public int CurrentIteration { get; set; }
        public string TotalIterations { get; set; }
    }
}
