/*
 * Registers through MEF the intellisense controller provider for editable quick watch value views,
 * ordered before the default completion controller. It combines the default controller strategy,
 * built from the imported Visual Studio properties, with the quick watch value content type.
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
	[ContentType(QuickWatchValueEditorCSharpType.ContentTypeName)]
	[TextViewRole(PredefinedTextViewRoles.Editable)]
	[Name("Quick Watch Value Completion Controller")]
	[Order(Before = "Default Completion Controller")]
	public class QuickWatchValueIntellisenseControllerProvider : EditorIntellisenseControllerProviderBase
	{
		[ImportingConstructor]
		public QuickWatchValueIntellisenseControllerProvider(IVsProperties vsProperties) : 
			base(new DefaultEditorIntellisenseControllerStrategy(vsProperties),
					QuickWatchValueEditorCSharpType.Instance)
		{
		}
	}
}
