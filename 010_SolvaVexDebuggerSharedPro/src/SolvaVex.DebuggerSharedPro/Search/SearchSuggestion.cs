namespace SolvaVex.DebuggerSharedPro.Search
{
    /// <summary>A text the search index holds that matches what the user typed, and how many members hold it.</summary>
    public class SearchSuggestion
    {
        public SearchSuggestion(string text, int count, string query)
        {
            Text = text;
            Count = count;
            Query = query;
        }

        public string Text { get; }

        public int Count { get; }

        public string Query { get; }
    }
}
