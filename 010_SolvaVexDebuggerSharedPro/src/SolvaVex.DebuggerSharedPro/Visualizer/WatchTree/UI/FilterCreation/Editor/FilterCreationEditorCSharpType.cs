using System.ComponentModel.Composition;
using Microsoft.VisualStudio.Utilities;
using SolvaVex.DebuggerSharedPro.UI.CodeEditor;

namespace SolvaVex.DebuggerSharedPro.Visualizer.WatchTree.UI.FilterCreation.Editor
{
    /// <summary>The content type of the watch filter's C# editor.</summary>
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
