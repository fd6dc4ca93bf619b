/*
 * Registers through MEF the intellisense controller provider for editable filter creation views,
 * ordered ahead of the default completion controller. It pairs the default controller strategy,
 * built from the imported Visual Studio properties, with the Instance of the filter creation
 * content type.
 */
using System.ComponentModel.Composition;
using Microsoft.VisualStudio.Language.Intellisense;
using Microsoft.VisualStudio.Text.Editor;
using Microsoft.VisualStudio.Utilities;
using SolvaVex.DebuggerSharedPro.UI.CodeEditor;
using SolvaVex.Infrastructure.Common.Services;

namespace SolvaVex.DebuggerSharedPro.Visualizer.WatchTree.UI.FilterCreation.Editor
{
    [Export(typeof(IIntellisenseControllerProvider))]
    [ContentType(FilterCreationEditorCSharpType.ContentTypeName)]
    [TextViewRole(PredefinedTextViewRoles.Editable)]
    [Name("Filter Creation Completion Controller")]
    [Order(Before = "Default Completion Controller")]
    public class FilterCreationIntellisenseControllerProvider : EditorIntellisenseControllerProviderBase
    {
        [ImportingConstructor]
        public FilterCreationIntellisenseControllerProvider(IVsProperties vsProperties) : 
            base(new DefaultEditorIntellisenseControllerStrategy(vsProperties),
                    FilterCreationEditorCSharpType.Instance)
        {
        }

    }
}
