namespace SolvaVex.CloudDebugger.Protocol.Intellisense
{
    public class OzCompletionItem
    {
        public string DisplayText { get; set; }
        public string InsertionText { get; set; }
        public string Accessiblity { get; set; }
        public int Kind { get; set; }
        public string Detail { get; set; }
        public string Documentation { get; set; }
    }
}
