/*
 * Exports an editor tagger provider for interline adornment tags in primary-document code views,
 * keyed "FluentException" through the InterLineHudTaggerProvider base.
 */
using System.ComponentModel.Composition;
using DebuggerShared.Hud.InterLine;
using Microsoft.VisualStudio.Text.Editor;
using Microsoft.VisualStudio.Text.Tagging;
using Microsoft.VisualStudio.Utilities;

namespace SolvaVex.DebuggerSharedPro.Hud.Implementation.FluentAnalysis.FluentExceptions
{
    [TextViewRole(PredefinedTextViewRoles.PrimaryDocument)]
    [Export(typeof(IViewTaggerProvider))]
    [Export]
    [TagType(typeof(InterLineAdornmentTag))]
    [ContentType("code")]
    internal class FluentExceptionTaggerProvider : InterLineHudTaggerProvider
    {
        private const string Key = "FluentException";

        public FluentExceptionTaggerProvider() : base(Key)
        {
        }
    }
}
