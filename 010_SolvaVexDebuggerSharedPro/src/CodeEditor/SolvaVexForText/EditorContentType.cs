/*
 * Names an editor content type and exports its definition through MEF. InheritedExport makes each
 * subclass an export of this base type. The nested default class exports a content type named
 * "EditorContentType" that derives from the "code" base, and it is reachable as Default.
 */
using System.ComponentModel.Composition;
using Microsoft.VisualStudio.Utilities;

namespace SolvaVex.DebuggerSharedPro.UI.CodeEditor
{
    [InheritedExport]
    public abstract class EditorContentType
    {
        private class DefaultEditorContentType : EditorContentType
        {
            private const string ContentTypeName = "EditorContentType";

            public override string TypeName => ContentTypeName;

            /// <summary>
            /// The export attributes carry the definition, so the property's value is just null.
            /// </summary>
            [Export]
            [Name(ContentTypeName)]
            [BaseDefinition(BaseTypeDefinition)]
            protected override ContentTypeDefinition ExportContentTypeDefinition => null;
        }

        public const string BaseTypeDefinition = "code";

        public static readonly EditorContentType Default = new DefaultEditorContentType();
        public abstract string TypeName { get; }

        protected abstract ContentTypeDefinition ExportContentTypeDefinition { get; }
    }
}
