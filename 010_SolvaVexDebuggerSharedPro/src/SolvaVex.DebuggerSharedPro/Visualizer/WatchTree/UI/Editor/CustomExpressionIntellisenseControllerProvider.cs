/*
 * Registers through MEF the intellisense controller provider for editable custom expression views.
 * It is ordered before the default completion controller. It pairs the default controller
 * strategy, built from the imported Visual Studio properties, with the custom expression content
 * type.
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
	[ContentType(CustomExpressionEditorCSharpType.ContentTypeName)]
	[TextViewRole(PredefinedTextViewRoles.Editable)]
	[Name("Custom Expression Completion Controller")]
	[Order(Before = "Default Completion Controller")]
	public class CustomExpressionIntellisenseControllerProvider : EditorIntellisenseControllerProviderBase
	{
		[ImportingConstructor]
		public CustomExpressionIntellisenseControllerProvider(IVsProperties vsProperties) : 
			base(new DefaultEditorIntellisenseControllerStrategy(vsProperties),
					CustomExpressionEditorCSharpType.Instance)
		{
		}
	}
}
