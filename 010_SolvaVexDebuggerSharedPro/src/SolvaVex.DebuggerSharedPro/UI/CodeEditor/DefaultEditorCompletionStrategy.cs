using DebuggerShared.Visualizer.Glyph;
using Microsoft.CodeAnalysis;
using Microsoft.VisualStudio.Language.Intellisense;
using Microsoft.VisualStudio.Text;
using SafeDebuggerShared.Visualizer.Controller;

namespace SolvaVex.DebuggerSharedPro.UI.CodeEditor
{
    /// <summary>
    /// Completion for an embedded editor: the symbols the hints service finds for the editor's text at the
    /// debugger's current position, as one completion set over the word at the caret.
    /// </summary>
    public class DefaultEditorCompletionStrategy
    {
        private readonly EditorContentType _contentType;
        private readonly IEditorIntellisenseHintsService _intellisenseHintsService;
        private readonly IGlyphProvider _glyphProvider;
        private readonly DebugController _debugController;

        public DefaultEditorCompletionStrategy(EditorContentType contentType, IEditorIntellisenseHintsService intellisenseHintsService,
            IGlyphProvider glyphProvider, DebugController debugController)
        {
            _contentType = contentType;
            _intellisenseHintsService = intellisenseHintsService;
            _glyphProvider = glyphProvider;
            _debugController = debugController;
        }

        public CompletionSet CalculateCompletionItems(ICompletionSession session)
        {
            var snapshot = session.TextView.TextBuffer.CurrentSnapshot;
            var triggerPosition = session.GetTriggerPoint(snapshot).GetValueOrDefault().Position;
            GetLookupContext(out SemanticModel semanticModel, out int positionInModel);

            var completionData = _intellisenseHintsService.GetAvailableSymbols(new IntellisenseSymbolsLookupParams
            {
                SemanticModel = semanticModel,
                PositionInModel = positionInModel,
                IntellisenseTargetString = GetTargetString(session, triggerPosition),
                PositionInTargetString = GetTargetStringPosition(session, triggerPosition)
            });

            var applicableTo = snapshot.CreateTrackingSpan(GetWordSpanAt(snapshot, triggerPosition), SpanTrackingMode.EdgeInclusive);
            return new EditorCompletionSet(_contentType, applicableTo, completionData, ConvertSymbolToItem);
        }

        /// <summary>Where the editor's text is looked up: by default where the debugger stopped.</summary>
        protected virtual void GetLookupContext(out SemanticModel semanticModel, out int positionInModel)
        {
            var parseData = _debugController.GetUpdatedParseData();
            semanticModel = parseData.SemanticModel;
            positionInModel = parseData.DebuggerPosition;
        }

        protected virtual string GetTargetString(ICompletionSession session, int sessionTriggerPosition)
        {
            return session.TextView.TextBuffer.CurrentSnapshot.GetText();
        }

        /// <summary>The position in the target string of the character before the trigger point.</summary>
        protected virtual int GetTargetStringPosition(ICompletionSession session, int sessionTriggerPosition)
        {
            return sessionTriggerPosition - 1;
        }

        private Completion ConvertSymbolToItem(ISymbol symbol)
        {
            var completion = new Completion(symbol.Name, symbol.Name, null, _glyphProvider?.GetGlyph(symbol)?.Source, null);
            CompletionUtils.UpdateCompletionWithSymbolData(completion, symbol);
            return completion;
        }

        private static Span GetWordSpanAt(ITextSnapshot snapshot, int position)
        {
            var start = position;
            while (start > 0 && IsIdentifierChar(snapshot[start - 1]))
            {
                start--;
            }

            var end = position;
            while (end < snapshot.Length && IsIdentifierChar(snapshot[end]))
            {
                end++;
            }

            return Span.FromBounds(start, end);
        }

        private static bool IsIdentifierChar(char c) => char.IsLetterOrDigit(c) || c == '_';
    }
}
