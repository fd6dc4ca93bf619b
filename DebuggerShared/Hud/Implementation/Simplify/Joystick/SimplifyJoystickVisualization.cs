using System.ComponentModel.Composition;
using DebuggerShared.Hud.InterLine;

namespace DebuggerShared.Hud.Implementation.Simplify.Joystick
{
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class SimplifyJoystickVisualization : InterlineVisualization
    {
        [ImportingConstructor]
        public SimplifyJoystickVisualization(OpenTextViewCollection openTextViewCollection, SimplifyJoystickAdornmentFactory adornmentFactory,
            SimplifyJoystickTaggerProvider taggerProvider)
            : base(openTextViewCollection, adornmentFactory, taggerProvider)
        {
        }
    }
}
