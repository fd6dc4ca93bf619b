using System.ComponentModel.Composition;
using Microsoft.VisualStudio.Utilities;
using SolvaVex.DebuggerSharedPro.UI.CodeEditor;

namespace SolvaVex.DebuggerSharedPro.Visualizer.TracePoints.Editor
{
    /// <summary>The content type of the tracepoint message editor (its {expressions} are classified by the tracepoint tagger).</summary>
    public class TracepointEditorCSharpType : EditorContentType
    {
        internal const string ContentTypeName = "TracepointCSharp";

        private TracepointEditorCSharpType()
        {
        }

        public static readonly EditorContentType Instance = new TracepointEditorCSharpType();

        public override string TypeName => ContentTypeName;

        [Export]
        [Name(ContentTypeName)]
        [BaseDefinition("code")]
        protected override ContentTypeDefinition ExportContentTypeDefinition => null;
    }
}
