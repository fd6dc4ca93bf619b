namespace SolvaVex.CloudDebugger.Protocol
{
    public class StackFrameInfo
    {
        public string FunctionName { get; set; }
        public string ModuleName { get; set; }
    }
}
