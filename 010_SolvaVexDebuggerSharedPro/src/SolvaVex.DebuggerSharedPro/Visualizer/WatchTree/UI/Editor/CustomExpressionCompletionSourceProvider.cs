/*
 * Registers through MEF the completion source provider for editable views of the custom expression
 * content type.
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
    [ContentType(CustomExpressionEditorCSharpType.ContentTypeName)]
    [TextViewRole(PredefinedTextViewRoles.Editable)]
    [Name("Custom Expression Completion Source")]
    public class CustomExpressionCompletionSourceProvider : EditorCompletionSourceProviderBase
    {
        /// <summary>
        /// MEF supplies the debug controller, hints service and glyph provider, which go into a
        /// CustomExpressionCompletionStrategy. Completion here therefore runs on text whose "[obj]"
        /// placeholders are replaced, not on the raw buffer.
        /// </summary>
        [ImportingConstructor]
        public CustomExpressionCompletionSourceProvider(DebugController debugController, IEditorIntellisenseHintsService intellisenseHintsService, global::DebuggerShared.Visualizer.Glyph.IGlyphProvider  glyphService) :
            base(new CustomExpressionCompletionStrategy(debugController, intellisenseHintsService, glyphService))
        {
        }
    }
}
