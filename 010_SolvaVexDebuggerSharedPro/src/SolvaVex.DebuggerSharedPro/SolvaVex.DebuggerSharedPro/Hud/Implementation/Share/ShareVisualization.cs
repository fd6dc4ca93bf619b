/*
 * Defines a single shared MEF export of the floating visualization used for the share adornment.
 * It wires the share adornment factories into the base class and pins the adornment to the
 * top-right of its line.
 */
using System.ComponentModel.Composition;
using DebuggerShared.Hud;
using DebuggerShared.Hud.Floating;

namespace SolvaVex.DebuggerSharedPro.Visualizer.Share
{
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal class ShareVisualization : FloatingVisualization
    {
        [ImportingConstructor]
        protected ShareVisualization(OpenTextViewCollection openTextViewCollection,ShareAdornmentFactory adornmentFactory,
            ShareAdornmentManagerFactory adornmentManagerFactory) : base(openTextViewCollection,adornmentFactory,adornmentManagerFactory)
        {
        }

        protected override FloatingPositioning FloatingPositioning => FloatingPositioning.TopRightOfLine;
        /// <summary>
        /// A negative offset moves the adornment 16 units horizontally against the line's top-right
        /// anchor.
        /// </summary>
        protected override double HorizontalOffset => -16;
        protected override double VerticalOffset => 0;
    }
}
