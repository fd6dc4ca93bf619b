/*
 * Registers through MEF the completion source provider for editable debug value views. Unlike the
 * custom expression provider, it uses the default completion strategy unchanged, so no placeholder
 * is substituted. MEF supplies the debug controller, hints service and glyph provider, which it
 * passes along with the debug value content type.
 */
using System.ComponentModel.Composition;
using SafeDebuggerShared.Visualizer.Controller;
using Microsoft.VisualStudio.Language.Intellisense;
using Microsoft.VisualStudio.Text.Editor;
using Microsoft.VisualStudio.Utilities;
using SolvaVex.DebuggerSharedPro.UI.CodeEditor;
using DebuggerShared.Visualizer.Glyph;

namespace SolvaVex.DebuggerSharedPro.Visualizer.WatchTree.UI.Editor
{
    [Export(typeof(ICompletionSourceProvider))]
    [ContentType(DebugValueEditorCSharpType.ContentTypeName)]
    [TextViewRole(PredefinedTextViewRoles.Editable)]
    [Name("Debug Value Completion Source")]
    public class DebugValueCompletionSourceProvider : EditorCompletionSourceProviderBase
    {
        [ImportingConstructor]
        public DebugValueCompletionSourceProvider(DebugController debugController, IEditorIntellisenseHintsService intellisenseHintsService,IGlyphProvider glyphService) :
            base(new DefaultEditorCompletionStrategy(DebugValueEditorCSharpType.Instance, intellisenseHintsService,glyphService, debugController))
        {
        }
    }
}
