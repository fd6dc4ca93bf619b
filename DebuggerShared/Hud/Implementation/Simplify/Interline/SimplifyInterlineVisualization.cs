using System.ComponentModel.Composition;
using DebuggerShared.Hud.InterLine;

namespace DebuggerShared.Hud.Implementation.Simplify.Interline
{
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class SimplifyInterlineVisualization : InterlineVisualization
    {
        [ImportingConstructor]
        public SimplifyInterlineVisualization(OpenTextViewCollection openTextViewCollection, SimplifyAdornmentFactory adornmentFactory,
            SimplifyInterlineTaggerProvider taggerProvider)
            : base(openTextViewCollection, adornmentFactory, taggerProvider)
        {
        }
    }
}
