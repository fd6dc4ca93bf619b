/*
 * Registers through MEF the completion source provider for editable quick watch value views. It
 * uses the default completion strategy unchanged, with no placeholder substitution. MEF supplies
 * the debug controller, hints service and glyph provider, which it passes along with the quick
 * watch value content type.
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
    [ContentType(QuickWatchValueEditorCSharpType.ContentTypeName)]
    [TextViewRole(PredefinedTextViewRoles.Editable)]
    [Name("Quick Watch Value Completion Source")]
    public class QuickWatchValueCompletionSourceProvider : EditorCompletionSourceProviderBase
    {
        [ImportingConstructor]
        public QuickWatchValueCompletionSourceProvider(DebugController debugController, IEditorIntellisenseHintsService intellisenseHintsService,IGlyphProvider glyphService) :
            base(new DefaultEditorCompletionStrategy(QuickWatchValueEditorCSharpType.Instance, intellisenseHintsService,glyphService, debugController))
        {
        }
    }
}
