/*
 * Registers the key processor provider for editable custom expression views, ordered before the
 * default processor. All of its behaviour comes from the base class.
 */
using System.ComponentModel.Composition;
using Microsoft.VisualStudio.Text.Editor;
using Microsoft.VisualStudio.Utilities;
using SolvaVex.DebuggerSharedPro.UI.CodeEditor;

namespace SolvaVex.DebuggerSharedPro.Visualizer.WatchTree.UI.Editor
{
	[Export(typeof(IKeyProcessorProvider))]
	[ContentType(CustomExpressionEditorCSharpType.ContentTypeName)]
	[TextViewRole(PredefinedTextViewRoles.Editable)]
	[Name("Custom Expression Key Processor")]
	[Order(Before = "default")]
	public class CustomExpressionKeyProcessorProvider : EditorKeyProcessorProviderBase
	{
	}
}
