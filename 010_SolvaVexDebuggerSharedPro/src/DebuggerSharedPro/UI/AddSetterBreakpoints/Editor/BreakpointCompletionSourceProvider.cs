/*
 * Registers, through MEF, a completion source provider for editable text views of the
 * BreakpointCSharp content type. The constructor only builds a BreakpointCompletionStategy from
 * the injected services and both breakpoint window controllers and passes it to the base provider.
 */
using System.ComponentModel.Composition;
using DebuggerShared.Visualizer.Glyph;
using Microsoft.VisualStudio.Language.Intellisense;
using Microsoft.VisualStudio.Text.Editor;
using Microsoft.VisualStudio.Utilities;
using SolvaVex.DebuggerSharedPro.Services;
using SolvaVex.DebuggerSharedPro.UI.CodeEditor;
using SolvaVex.Infrastructure.Common;
using SolvaVex.Infrastructure.Roslyn.Utilities;
using SafeDebuggerShared.Visualizer.Controller;

namespace SolvaVex.DebuggerSharedPro.UI.AddSetterBreakpoints.Editor
{
    [Export(typeof(ICompletionSourceProvider))]
    [ContentType("BreakpointCSharp")]
    [TextViewRole(PredefinedTextViewRoles.Editable)]
    [Name("Breakpoint Completion Source")]
    public class BreakpointCompletionSourceProvider : EditorCompletionSourceProviderBase
    {
        [ImportingConstructor]
        public BreakpointCompletionSourceProvider(
            IRoslynServices roslynServices,
            IEditorIntellisenseHintsService intellisenseHintsService, IGlyphProvider glyphService,
            DebugController debugController,
            SetterBreakpointWindowController setterBreakpointWindowController, ConditionalBreakpointEditorWindowController conditionalBreakpointEditorWindowController) :
            base(new BreakpointCompletionStategy(
                BreakpointEditorCSharpType.Instance, intellisenseHintsService, glyphService, debugController, setterBreakpointWindowController, conditionalBreakpointEditorWindowController, roslynServices))
        { }
    }
}
