/*
 * Exports a key processor for editable "BreakpointCSharp" views, ordered before "default"; all of
 * its behavior comes from EditorKeyProcessorProviderBase.
 */
using System.ComponentModel.Composition;
using SolvaVex.DebuggerSharedPro.UI.CodeEditor;
using Microsoft.VisualStudio.Text.Editor;
using Microsoft.VisualStudio.Utilities;

namespace SolvaVex.DebuggerSharedPro.UI.AddSetterBreakpoints.Editor
{
    [Export(typeof(IKeyProcessorProvider))]
    [ContentType("BreakpointCSharp")]
    [TextViewRole(PredefinedTextViewRoles.Editable)]
    [Name("Breakpoint Key Processor")]
    [Order(Before = "default")]
    public class BreakpointKeyProcessorProvider : EditorKeyProcessorProviderBase
    {
    }
}
