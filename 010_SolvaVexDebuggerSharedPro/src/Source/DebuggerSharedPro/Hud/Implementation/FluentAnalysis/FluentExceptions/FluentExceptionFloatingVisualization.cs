/*
 * Joins the fluent exception adornment factory and tagger provider to the InterlineVisualization
 * base as one MEF export, adding no members of its own.
 */
using System.ComponentModel.Composition;
using DebuggerShared.Hud;
using DebuggerShared.Hud.InterLine;

namespace SolvaVex.DebuggerSharedPro.Hud.Implementation.FluentAnalysis.FluentExceptions
{
    [Export]
    internal class FluentExceptionFloatingVisualization : InterlineVisualization
    {
        [ImportingConstructor]
        protected FluentExceptionFloatingVisualization(OpenTextViewCollection openTextViewCollection, FluentExceptionAdornmentFactory adornmentFactory, FluentExceptionTaggerProvider taggerProvider)
            : base(openTextViewCollection, adornmentFactory, taggerProvider)
        {
        }
    }
}
