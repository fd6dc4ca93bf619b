/*
 * Registers the key processor provider for editable filter creation views, ordered before the
 * default processor. All of its key handling comes from the base class.
 */
using System.ComponentModel.Composition;
using Microsoft.VisualStudio.Text.Editor;
using Microsoft.VisualStudio.Utilities;
using SolvaVex.DebuggerSharedPro.UI.CodeEditor;

namespace SolvaVex.DebuggerSharedPro.Visualizer.WatchTree.UI.FilterCreation.Editor
{
    [Export(typeof(IKeyProcessorProvider))]
    [ContentType(FilterCreationEditorCSharpType.ContentTypeName)]
    [TextViewRole(PredefinedTextViewRoles.Editable)]
    [Name("Filter Creation Key Processor")]
    [Order(Before = "default")]
    public class FilterCreationKeyProcessorProvider : EditorKeyProcessorProviderBase
    {
    }
}
