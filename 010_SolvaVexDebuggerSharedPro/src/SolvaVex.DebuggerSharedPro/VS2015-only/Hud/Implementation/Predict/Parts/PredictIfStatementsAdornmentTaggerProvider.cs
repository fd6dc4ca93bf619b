/*
 * Exports a view tagger provider for inter-line adornment tags. It covers code content in primary
 * document views and in views with the predict margin projection role, and it passes the fixed key
 * "Predict" to the inter-line HUD base.
 */
using System.ComponentModel.Composition;
using DebuggerShared.Hud.InterLine;
using Microsoft.VisualStudio.Text.Editor;
using Microsoft.VisualStudio.Text.Tagging;
using Microsoft.VisualStudio.Utilities;

namespace SolvaVex.DebuggerSharedPro.Hud.Implementation.Predict.Parts.IfStatements
{
    [TextViewRole(PredefinedTextViewRoles.PrimaryDocument)]
    [TextViewRole("PredictMarginProjectionRole")]
    [Export]
    [Export(typeof(IViewTaggerProvider))]
    [TagType(typeof(InterLineAdornmentTag))]
    [ContentType("code")]
    internal class PredictIfStatementsAdornmentTaggerProvider : InterLineHudTaggerProvider
    {
        /// <summary>
        /// This is the only configuration the provider supplies; it goes to the base constructor
        /// unchanged.
        /// </summary>
        private const string Key = "Predict";

        [ImportingConstructor]
        public PredictIfStatementsAdornmentTaggerProvider() : base(Key)
        {
        }

    }
}
