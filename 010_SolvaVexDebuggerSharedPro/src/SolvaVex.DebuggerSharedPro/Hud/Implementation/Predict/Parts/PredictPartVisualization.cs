/*
 * Puts the predict-part adornment factory and its tagger provider under the inter-line
 * visualization base. As a shared MEF export, it is the single visualization that the predict-part
 * controller receives.
 */
using DebuggerShared.Hud;
using DebuggerShared.Hud.InterLine;
using System.ComponentModel.Composition;

namespace SolvaVex.DebuggerSharedPro.Hud.Implementation.Predict.Parts
{
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    class PredictPartVisualization : InterlineVisualization
    {
        /// <summary>
        /// Adds no logic of its own; all behaviour comes from the base class.
        /// </summary>
        [ImportingConstructor]
        protected PredictPartVisualization(OpenTextViewCollection openTextViewCollection, PredictPartAdornmentFactory predictPartAdornmentFactory, PredictPartAdornmentTaggerProvider predictPartAdornmentTaggerProvider)
            : base(openTextViewCollection, predictPartAdornmentFactory, predictPartAdornmentTaggerProvider)
        {
        }
    }
}
