/*
 * Exports the shared inter-line visualization that the if-statements prediction controller
 * imports. It passes the if-statements adornment factory and tagger provider to the
 * InterlineVisualization base and adds no behavior of its own.
 */
namespace SolvaVex.DebuggerSharedPro.Hud.Implementation.Predict.Parts.IfStatements
{
    using System.ComponentModel.Composition;
    using global::DebuggerShared.Hud;
    using global::DebuggerShared.Hud.InterLine;

    // ReSharper disable once ClassNeverInstantiated.Global
    // ReSharper disable once UnusedMember.Global
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal class PredictIfStatementsVisualization : InterlineVisualization
    {
        /// <summary>
        /// MEF calls this protected constructor and supplies all three dependencies.
        /// </summary>
        [ImportingConstructor]
        protected PredictIfStatementsVisualization(
            OpenTextViewCollection openTextViewCollection, 
            PredictIfStatementsAdornmentFactory predictPartAdornmentFactory,
            PredictIfStatementsAdornmentTaggerProvider predictPartAdornmentTaggerProvider) : 
            base(openTextViewCollection, predictPartAdornmentFactory, predictPartAdornmentTaggerProvider)
        {
        }
    }
}
