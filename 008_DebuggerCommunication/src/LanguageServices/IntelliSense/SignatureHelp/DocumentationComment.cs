namespace SolvaVex.CloudDebugger.Protocol.Intellisense.SignatureHelp
{
    public class DocumentationComment
    {
        public string SummaryText { get; set; }
        public string ReturnsText { get; set; }
    }
}
