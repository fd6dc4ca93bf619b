/*
 * Registers through MEF the intellisense controller provider for editable debug value views,
 * placed before the default completion controller. It combines the default controller strategy,
 * built from the imported Visual Studio properties, with the debug value content type.
 */
using System.ComponentModel.Composition;
using Microsoft.VisualStudio.Language.Intellisense;
using Microsoft.VisualStudio.Text.Editor;
using Microsoft.VisualStudio.Utilities;
using SolvaVex.DebuggerSharedPro.UI.CodeEditor;
using SolvaVex.Infrastructure.Common.Services;

namespace SolvaVex.DebuggerSharedPro.Visualizer.WatchTree.UI.Editor
{
	[Export(typeof(IIntellisenseControllerProvider))]
	[ContentType(DebugValueEditorCSharpType.ContentTypeName)]
	[TextViewRole(PredefinedTextViewRoles.Editable)]
	[Name("Debug Value Completion Controller")]
	[Order(Before = "Default Completion Controller")]
	public class DebugValueIntellisenseControllerProvider : EditorIntellisenseControllerProviderBase
	{
		[ImportingConstructor]
		public DebugValueIntellisenseControllerProvider(IVsProperties vsProperties) : 
			base(new DefaultEditorIntellisenseControllerStrategy(vsProperties),
					DebugValueEditorCSharpType.Instance)
		{
		}
	}
}
