/*
 * Shared floating visualization for the mute control. It pairs the mute adornment factory with its
 * manager factory, places one adornment per line, and shifts it 5 to the left with no vertical
 * shift.
 */
using System.ComponentModel.Composition;
using DebuggerShared.Hud;
using DebuggerShared.Hud.Floating;

namespace SolvaVex.DebuggerSharedPro.Hud.Implementation.FluentAnalysis.Mute
{
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal class MuteFluentQueryVisualization : FloatingVisualization
    {
        [ImportingConstructor]
        protected MuteFluentQueryVisualization(OpenTextViewCollection openTextViewCollection,
            MuteFluentQueryAdornmentFactory expressionPartAdornmentFactory,
            MuteFluentQueryAdornmentTaggerProvider expressionPartAdornmentTaggerProvider)
            : base(openTextViewCollection, expressionPartAdornmentFactory, expressionPartAdornmentTaggerProvider)
        {
        }



        protected override FloatingPositioning FloatingPositioning => FloatingPositioning.PerLine;

        protected override double HorizontalOffset => -5;

        protected override double VerticalOffset => 0;
    }
}
