/*
 * Wires the setter-breakpoint adornment factory and tagger provider into the base inter-line
 * visualization over the open text views; the HUD controller imports it as the visualization it
 * drives.
 */
using System.ComponentModel.Composition;
using DebuggerShared.Hud;
using DebuggerShared.Hud.InterLine;
using DebuggerShared.Hud.Implementation.Identifier;

namespace SolvaVex.DebuggerSharedPro.Hud.Implementation.SetterBreakpointHit
{
    [Export]
    internal class SetterBreakpointHitVisualization : InterlineVisualization
    {
        [ImportingConstructor]
         public SetterBreakpointHitVisualization(SetterBreakpointAdornmentFactory adornmentFactory, OpenTextViewCollection openTextViewCollection, SetterBreakpointTaggerProvider taggerProvider) 
             : base(openTextViewCollection, adornmentFactory, taggerProvider)
        {
        }
    }
}
