/*
 * Content type for the breakpoint condition editor: a singleton reached through Instance, whose
 * TypeName is BreakpointCSharp, exported to the editor as a content type based on the built-in
 * code type.
 */
using System.ComponentModel.Composition;
using DebuggerShared.Visualizer.Glyph;
using Microsoft.VisualStudio.Language.Intellisense;
using Microsoft.VisualStudio.Text.Editor;
using Microsoft.VisualStudio.Utilities;
using SolvaVex.DebuggerSharedPro.Services;
using SolvaVex.DebuggerSharedPro.UI.CodeEditor;
using SolvaVex.Infrastructure.Common;
using SolvaVex.Infrastructure.Roslyn.Utilities;
using SafeDebuggerShared.Visualizer.Controller;

namespace SolvaVex.DebuggerSharedPro.UI.AddSetterBreakpoints.Editor
{
    public class BreakpointEditorCSharpType : EditorContentType
    {
        #region Implementation of IEditorContentType

        public override string TypeName => ContentTypeName;

        #endregion

        #region Internal and Private

        internal const string ContentTypeName = "BreakpointCSharp";
        public static readonly EditorContentType Instance = new BreakpointEditorCSharpType();

        private BreakpointEditorCSharpType()
        {
        }
        #endregion

        /// <summary>
        /// The exported definition acts only as a MEF marker whose Name and BaseDefinition
        /// attributes the editor reads, so returning null is enough.
        /// </summary>
        [Export]
        [Name(ContentTypeName)]
        [BaseDefinition("code")]
        protected override ContentTypeDefinition ExportContentTypeDefinition => null;
    }
}
