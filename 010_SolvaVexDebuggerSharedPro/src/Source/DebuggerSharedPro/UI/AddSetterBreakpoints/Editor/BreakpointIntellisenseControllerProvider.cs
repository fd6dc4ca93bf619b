/*
 * Exports an IntellisenseControllerProvider for editable views of the "BreakpointCSharp" content
 * type, ordered before the default completion controller. All of its behavior comes from the base
 * class, configured with a BreakpointIntellisenseControllerStrategy built from the injected
 * DebugController and IVsProperties, together with BreakpointEditorCSharpType.Instance.
 */
using System.ComponentModel.Composition;
using SolvaVex.Infrastructure.Common.Services;
using SolvaVex.DebuggerSharedPro.UI.CodeEditor;
using SafeDebuggerShared.Visualizer.Controller;
using Microsoft.VisualStudio.Language.Intellisense;
using Microsoft.VisualStudio.Text.Editor;
using Microsoft.VisualStudio.Utilities;

namespace SolvaVex.DebuggerSharedPro.UI.AddSetterBreakpoints.Editor
{
    [Export(typeof(IIntellisenseControllerProvider))]
    [ContentType("BreakpointCSharp")]
    [TextViewRole(PredefinedTextViewRoles.Editable)]
    [Name("Breakpoint Completion Controller")]
    [Order(Before = "Default Completion Controller")]
    public class BreakpointIntellisenseControllerProvider : EditorIntellisenseControllerProviderBase
    {
        [ImportingConstructor]
        public BreakpointIntellisenseControllerProvider(DebugController debugController, IVsProperties vsProperties)
            : base(new BreakpointIntellisenseControllerStrategy(debugController, vsProperties), BreakpointEditorCSharpType.Instance)
        {
        }
    }
}
