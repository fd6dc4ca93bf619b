using DebuggerShared.Roslyn;
using DebuggerShared.Services;
using DebuggerShared.Visualizer.Glyph;
using Microsoft.CodeAnalysis;
using SafeDebuggerShared.Visualizer.Controller;
using SolvaVex.DebuggerSharedPro.UI.CodeEditor;
using SolvaVex.Infrastructure.Common;

namespace SolvaVex.DebuggerSharedPro.UI.AddSetterBreakpoints.Editor
{
    /// <summary>
    /// Completion for a breakpoint's condition: the names in scope where the edited breakpoint stands (on a setter, inside
    /// it, where "value" is known), not where the debugger stopped; without a located breakpoint, as any editor.
    /// </summary>
    public abstract class AbstractBreakpointsEditorComletionStrategy : DefaultEditorCompletionStrategy
    {
        private readonly IRoslynServices _roslynServices;

        protected AbstractBreakpointsEditorComletionStrategy(EditorContentType contentType, IEditorIntellisenseHintsService intellisenseHintsService,
            IGlyphProvider glyphProvider, DebugController debugController, IRoslynServices roslynServices)
            : base(contentType, intellisenseHintsService, glyphProvider, debugController)
        {
            _roslynServices = roslynServices;
        }

        protected abstract BreakpointInfoBase GetCurrentlyEditedBreakpoint();

        protected override void GetLookupContext(out SemanticModel semanticModel, out int positionInModel)
        {
            FileLocation location = GetCurrentlyEditedBreakpoint()?.ActualLocation;
            if (location == null)
            {
                base.GetLookupContext(out semanticModel, out positionInModel);
                return;
            }

            semanticModel = _roslynServices.GetSemanticModel(location.FilePath);
            SyntaxTree syntaxTree = semanticModel.SyntaxTree;
            positionInModel = syntaxTree.GetPosition(location.Location).AugmentPositionOfClosedCurlyBrace(syntaxTree);
        }
    }
}
