using System.ComponentModel.Composition;
using DebuggerShared.Hud.InterLine;
using Microsoft.VisualStudio.Text.Editor;
using Microsoft.VisualStudio.Text.Tagging;
using Microsoft.VisualStudio.Utilities;

namespace DebuggerShared.Hud.Implementation.Simplify.Joystick
{
    [Export]
    [Export(typeof(IViewTaggerProvider))]
    [TagType(typeof(InterLineAdornmentTag))]
    [ContentType("code")]
    [TextViewRole(PredefinedTextViewRoles.PrimaryDocument)]
    public class SimplifyJoystickTaggerProvider : InterLineHudTaggerProvider
    {
        public SimplifyJoystickTaggerProvider() : base("SimplifyJoystick")
        {
        }
    }
}
