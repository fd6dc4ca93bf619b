/*
 * Search kinds: none, plain text search, or conditional search.
 */
namespace SolvaVex.DebuggerSharedPro.Search
{
    public enum SearchMode
    {
        None,
        TextSearch,
        ConditionalSearch
    }
}
