using Microsoft.CodeAnalysis;

namespace SolvaVex.DebuggerSharedPro.UI.CodeEditor
{
    /// <summary>Where completion symbols are looked up: a position in a semantic model, and the text being completed there.</summary>
    public class IntellisenseSymbolsLookupParams
    {
        public SemanticModel SemanticModel { get; set; }

        public int PositionInModel { get; set; }

        public string IntellisenseTargetString { get; set; }

        public int PositionInTargetString { get; set; }
    }
}
