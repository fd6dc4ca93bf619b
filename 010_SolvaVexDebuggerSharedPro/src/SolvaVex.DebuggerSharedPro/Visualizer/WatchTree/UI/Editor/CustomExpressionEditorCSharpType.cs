/*
 * Defines the single custom expression content type, derived from the editor's "code" type. The
 * exported null property only carries the name and base-definition attributes.
 */
using System.ComponentModel.Composition;
using Microsoft.VisualStudio.Utilities;
using SolvaVex.DebuggerSharedPro.UI.CodeEditor;

namespace SolvaVex.DebuggerSharedPro.Visualizer.WatchTree.UI.Editor
{
	public class CustomExpressionEditorCSharpType : EditorContentType
	{
		internal const string ContentTypeName = "CustomExpressionCSharp";
		private CustomExpressionEditorCSharpType()
		{
		}

		public static readonly EditorContentType Instance = new CustomExpressionEditorCSharpType();

		public override string TypeName => ContentTypeName;

		[Export]
		[Name(ContentTypeName)]
		[BaseDefinition("code")]
		protected override ContentTypeDefinition ExportContentTypeDefinition => null;
	}
}
