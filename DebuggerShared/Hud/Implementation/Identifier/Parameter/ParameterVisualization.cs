using System.ComponentModel.Composition;
using DebuggerShared.Hud.InterLine;

namespace DebuggerShared.Hud.Implementation.Identifier.Parameter
{
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class ParameterVisualization : InterlineVisualization
    {
        [ImportingConstructor]
        public ParameterVisualization(OpenTextViewCollection openTextViewCollection, ParameterAdornmentFactory adornmentFactory, ParameterTaggerProvider taggerProvider)
            : base(openTextViewCollection, adornmentFactory, taggerProvider)
        {
        }
    }
}
