/*
 * Registers the prediction panel as a single shared floating visualization built from the given
 * text views and adornment factories; the subclass only fixes where the base class places it.
 */
using System.ComponentModel.Composition;
using DebuggerShared.Hud;
using DebuggerShared.Hud.Floating;

namespace SolvaVex.DebuggerSharedPro.Visualizer.PredictEndOfMethod
{
    [Export]
    [PartCreationPolicy(System.ComponentModel.Composition.CreationPolicy.Shared)]
    internal class PredictEndOfMethodVisualization : FloatingVisualization
    {
        [ImportingConstructor]
        protected PredictEndOfMethodVisualization(OpenTextViewCollection openTextViewCollection, PredictEndOfMethodAdornmentFactory adornmentFactory, PredictEndOfMethodAdornmentManagerFactory adornmentManagerFactory) : base(openTextViewCollection, adornmentFactory, adornmentManagerFactory)
        {
        }

        /// <summary>
        /// Anchored to the right with zero horizontal and vertical offset, so the base positioning
        /// applies with no extra shift.
        /// </summary>
        protected override FloatingPositioning FloatingPositioning => FloatingPositioning.Right;
        
        protected override double HorizontalOffset => 0d;

        protected override double VerticalOffset => 0;
    }
}
