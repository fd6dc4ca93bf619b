using System.ComponentModel.Composition;
using DebuggerShared.Hud.InterLine;
using Microsoft.VisualStudio.Text.Editor;
using Microsoft.VisualStudio.Text.Tagging;
using Microsoft.VisualStudio.Utilities;

namespace DebuggerShared.Hud.Implementation.Simplify.Interline
{
    [Export]
    [Export(typeof(IViewTaggerProvider))]
    [TagType(typeof(InterLineAdornmentTag))]
    [ContentType("code")]
    [TextViewRole(PredefinedTextViewRoles.PrimaryDocument)]
    public class SimplifyInterlineTaggerProvider : InterLineHudTaggerProvider
    {
        public SimplifyInterlineTaggerProvider() : base("SimplifyInterline")
        {
        }
    }
}
