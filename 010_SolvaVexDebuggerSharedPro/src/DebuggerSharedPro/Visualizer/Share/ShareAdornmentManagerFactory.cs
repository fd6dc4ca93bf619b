/*
 * Registers the share adornment manager for interactive text views and declares the adornment
 * layer it draws on. MEF creates one shared instance, and the base class receives the manager key
 * and layer name.
 */
namespace SolvaVex.DebuggerSharedPro.Visualizer.Share
{
    using System.ComponentModel.Composition;
    using global::DebuggerShared.Hud.Floating;
    using global::DebuggerShared.Visualizer.StatementsVisualization;
    using JetBrains.Annotations;
    using Microsoft.VisualStudio.Text.Editor;
    using Microsoft.VisualStudio.Utilities;

    [ContentType("text"), TextViewRole("INTERACTIVE")]
    [Export]
    [Export(typeof(IWpfTextViewCreationListener))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal class ShareAdornmentManagerFactory : FloatingAdornmentManagerFactory
    {
        /// <summary>
        /// This name ties the base manager to the layer definition below through its Name
        /// attribute, so both must stay identical.
        /// </summary>
        private const string LayerName = "ShareAdornment";
        private const string Key       = "ShareAdornmentFloatingManager";

        [ImportingConstructor]
        public ShareAdornmentManagerFactory() : base(Key, LayerName)
        {
        }

#pragma warning disable 0169
        /// <summary>
        /// MEF reads this field's export attributes to define the layer, placed above the text and
        /// below the caret. The field itself is never read, which is why warning 0169 is
        /// suppressed.
        /// </summary>
        [Export, Name(LayerName), Order(After = PredefinedAdornmentLayers.Text, Before = PredefinedAdornmentLayers.Caret), UsedImplicitly]
        internal AdornmentLayerDefinition _adornmentLayer;
#pragma warning restore 0169
    }
}
