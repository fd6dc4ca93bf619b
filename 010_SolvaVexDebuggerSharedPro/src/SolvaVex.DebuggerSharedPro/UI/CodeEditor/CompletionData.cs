using System.Collections.Generic;
using System.Linq;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp.Syntax;

namespace SolvaVex.DebuggerSharedPro.UI.CodeEditor
{
    /// <summary>What the editor's completion offers: the symbols available for the expression being completed,
    /// with the text and the position in it they complete.</summary>
    public class CompletionData
    {
        public CompletionData(string targetText, int positionInTargetText, ExpressionSyntax targetExpression, IEnumerable<ISymbol> availableSymbols)
        {
            TargetText = targetText;
            PositionInTargetText = positionInTargetText;
            TargetExpression = targetExpression;
            AvailableSymbols = availableSymbols?.ToArray() ?? new ISymbol[0];
        }

        public string TargetText { get; private set; }

        public int PositionInTargetText { get; private set; }

        public ExpressionSyntax TargetExpression { get; private set; }

        public IEnumerable<ISymbol> AvailableSymbols { get; private set; }
    }
}
