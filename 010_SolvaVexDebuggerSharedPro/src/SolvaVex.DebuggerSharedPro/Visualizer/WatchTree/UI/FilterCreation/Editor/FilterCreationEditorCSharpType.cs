using System.ComponentModel.Composition;
using Microsoft.VisualStudio.Utilities;
using SolvaVex.DebuggerSharedPro.UI.CodeEditor;

namespace SolvaVex.DebuggerSharedPro.Visualizer.WatchTree.UI.FilterCreation.Editor
{
	// The content type of the editor in which a collection filter is typed (as CustomExpressionEditorCSharpType is the custom expressions').
	public class FilterCreationEditorCSharpType : EditorContentType
	{
		internal const string ContentTypeName = "FilterCreationCSharp";
		private FilterCreationEditorCSharpType()
		{
		}

		public static readonly EditorContentType Instance = new FilterCreationEditorCSharpType();

		public override string TypeName => ContentTypeName;

		[Export]
		[Name(ContentTypeName)]
		[BaseDefinition("code")]
		protected override ContentTypeDefinition ExportContentTypeDefinition => null;
	}
}
