/*
 * Defines the single debug value content type, derived from the editor's "code" type. The private
 * constructor keeps Instance the only object, and the exported null property only carries the
 * attributes.
 */
using System.ComponentModel.Composition;
using Microsoft.VisualStudio.Utilities;
using SolvaVex.DebuggerSharedPro.UI.CodeEditor;

namespace SolvaVex.DebuggerSharedPro.Visualizer.WatchTree.UI.Editor
{
	public class DebugValueEditorCSharpType : EditorContentType
	{
		internal const string ContentTypeName = "DebugValueCSharp";
		private DebugValueEditorCSharpType()
		{
		}

		public static readonly EditorContentType Instance = new DebugValueEditorCSharpType();

		public override string TypeName => ContentTypeName;

		[Export]
		[Name(ContentTypeName)]
		[BaseDefinition("code")]
		protected override ContentTypeDefinition ExportContentTypeDefinition => null;
	}
}
