/*
 * Registers a shared floating adornment manager for interactive text views with text content. The
 * manager is keyed MuteFluentFloatingManager and draws in its own MuteFluent layer, which sits
 * above the text and below the caret.
 */
using System.ComponentModel.Composition;
using DebuggerShared.Hud.Floating;
using JetBrains.Annotations;
using Microsoft.VisualStudio.Text.Editor;
using Microsoft.VisualStudio.Utilities;

namespace SolvaVex.DebuggerSharedPro.Hud.Implementation.FluentAnalysis.Mute
{
    [Export(typeof(IWpfTextViewCreationListener))]
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    [TextViewRole(PredefinedTextViewRoles.Interactive)]
    [ContentType("text")]
    internal class MuteFluentQueryAdornmentTaggerProvider : FloatingAdornmentManagerFactory
    {
        private const string LayerName = "MuteFluent";
        private const string Key = "MuteFluentFloatingManager";

        /// <summary>
        /// This field only carries the MEF layer export, and its null value is never read here.
        /// </summary>
        [Export(typeof(AdornmentLayerDefinition))]
        [Name(LayerName)]
        [Order(After = PredefinedAdornmentLayers.Text, Before = PredefinedAdornmentLayers.Caret)]
        [UsedImplicitly]
        internal AdornmentLayerDefinition _adornmentLayer = null;

        [ImportingConstructor]
        public MuteFluentQueryAdornmentTaggerProvider() : base(Key, LayerName)
        {
        }
    }
}
