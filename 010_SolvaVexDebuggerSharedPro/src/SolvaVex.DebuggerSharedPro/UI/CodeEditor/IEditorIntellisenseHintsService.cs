using DebuggerShared;
using Microsoft.CodeAnalysis;

namespace SolvaVex.DebuggerSharedPro.UI.CodeEditor
{
    /// <summary>
    /// Service which provides hints for the Editor Intellisense service
    /// </summary>
    public interface IEditorIntellisenseHintsService
    {
        /// <summary>
        /// Get all the available symbols in the current context
        /// </summary>
        CompletionData GetAvailableSymbols(IntellisenseSymbolsLookupParams lookupParameters);
    }
}
