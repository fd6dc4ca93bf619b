/*
 * Completion strategy for breakpoint condition editors; it tells the shared base strategy which
 * breakpoint is being edited by asking the setter and conditional window controllers.
 */
using DebuggerShared.Services;
using DebuggerShared.Visualizer.Glyph;
using SolvaVex.DebuggerSharedPro.Services;
using SolvaVex.DebuggerSharedPro.UI.CodeEditor;
using SolvaVex.Infrastructure.Common;
using SafeDebuggerShared.Visualizer.Controller;

namespace SolvaVex.DebuggerSharedPro.UI.AddSetterBreakpoints.Editor
{
    public class BreakpointCompletionStategy : AbstractBreakpointsEditorComletionStrategy
    {
        private readonly SetterBreakpointWindowController _setterBreakpointWindowController;
        private readonly ConditionalBreakpointEditorWindowController _conditionalBreakpointEditorWindowController;


        public BreakpointCompletionStategy(EditorContentType contentType, IEditorIntellisenseHintsService intellisenseHintsService,
            IGlyphProvider glyphService,
            DebugController debugController,
            SetterBreakpointWindowController setterBreakpointWindowController,
            ConditionalBreakpointEditorWindowController conditionalBreakpointEditorWindowController,
            IRoslynServices roslynServices) : base(contentType, intellisenseHintsService, glyphService, debugController, roslynServices)
        {
            _setterBreakpointWindowController = setterBreakpointWindowController;
            _conditionalBreakpointEditorWindowController = conditionalBreakpointEditorWindowController;
        }

        /// <summary>
        /// Each controller returns null unless its window is open. The setter editor's breakpoint
        /// wins when both are open, the conditional one is used otherwise, and null is returned
        /// when neither editor is open.
        /// </summary>
        protected override BreakpointInfoBase GetCurrentlyEditedBreakpoint()
        {
            return _setterBreakpointWindowController.CurrentlyEditedBreakpoint ?? (BreakpointInfoBase)_conditionalBreakpointEditorWindowController.CurrentlyEditedBreakpoint;
        }
    }
}
