namespace SolvaVex.CloudDebugger.Protocol.Intellisense
{
    public class OzIntellisenseData
    {
        public OzCompletionItem[] CompletionItems { get; set; }
    }
}
