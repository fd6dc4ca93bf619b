/*
 * Defines the single quick watch value content type, derived from the editor's "code" type. The
 * private constructor keeps Instance the only object, and the exported null property only carries
 * the name and base-definition attributes.
 */
using System.ComponentModel.Composition;
using Microsoft.VisualStudio.Utilities;
using SolvaVex.DebuggerSharedPro.UI.CodeEditor;

namespace SolvaVex.DebuggerSharedPro.Visualizer.WatchTree.UI.Editor
{
	public class QuickWatchValueEditorCSharpType : EditorContentType
	{
		internal const string ContentTypeName = "QuickWatchValueCSharp";
		private QuickWatchValueEditorCSharpType()
		{
		}

		public static readonly EditorContentType Instance = new QuickWatchValueEditorCSharpType();

		public override string TypeName => ContentTypeName;

		[Export]
		[Name(ContentTypeName)]
		[BaseDefinition("code")]
		protected override ContentTypeDefinition ExportContentTypeDefinition => null;
	}
}
