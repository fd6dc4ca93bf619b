/*
 * Exports one shared interline visualization for fluent expression parts. It passes the open text
 * views, the part adornment factory and its tagger provider to the InterlineVisualization base,
 * and since it adds no members, all its behavior comes from that base.
 */
using System.ComponentModel.Composition;
using DebuggerShared.Hud;
using DebuggerShared.Hud.InterLine;
using DebuggerShared.Hud.Implementation.Identifier;

namespace SolvaVex.DebuggerSharedPro.Hud.Implementation.FluentAnalysis.Parts
{
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal class FluentExpressionPartVisualization : InterlineVisualization
    {
        [ImportingConstructor]
        protected FluentExpressionPartVisualization(OpenTextViewCollection openTextViewCollection,
            FluentExpressionPartAdornmentFactory expressionPartAdornmentFactory,
            FluentExpressionPartAdornmentTaggerProvider expressionPartAdornmentTaggerProvider)
            : base(openTextViewCollection, expressionPartAdornmentFactory, expressionPartAdornmentTaggerProvider)
        {
        }
    }
}
