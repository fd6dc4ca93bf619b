using System.ComponentModel.Composition;
using DebuggerShared.Hud;
using DebuggerShared.Hud.Floating;

namespace SolvaVex.DebuggerSharedPro.Hud.Implementation.Recursion
{
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal class RecursionVisualization : FloatingVisualization
    {
        [ImportingConstructor]
        protected RecursionVisualization(OpenTextViewCollection openTextViewCollection, RecursionAdornmentFactory adornmentFactory,
            RecursionAdornmentManagerFactory adornmentManagerFactory) : base(openTextViewCollection, adornmentFactory, adornmentManagerFactory)
        {
        }

        protected override FloatingPositioning FloatingPositioning => FloatingPositioning.Right;
        protected override double HorizontalOffset => 0;
        protected override double VerticalOffset => 0;
    }
}
