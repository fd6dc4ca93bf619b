/*
 * Builds a Lucene document from one debug property, its location and whether it matches the
 * filter.
 */
using DebuggerShared;
using Lucene.Net.Documents;

namespace SolvaVex.DebuggerSharedPro.ExtensionMethods.Helpers.JsonSerializedDebugValues
{
    public interface IDocumentProvider
    {
        Document CreateDocument((IVsDebugPropertyAbstraction debugProperty, string location, bool matchesFilter) toIndex);
    }
}
