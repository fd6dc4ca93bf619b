using DebuggerShared;
using Lucene.Net.Documents;

namespace SolvaVex.DebuggerSharedPro.ExtensionMethods.Helpers.JsonSerializedDebugValues
{
    public interface IDocumentProvider
    {
        Document CreateDocument((IVsDebugPropertyAbstraction prop, string path, bool hexDisplayMode) toIndex);
    }
}
