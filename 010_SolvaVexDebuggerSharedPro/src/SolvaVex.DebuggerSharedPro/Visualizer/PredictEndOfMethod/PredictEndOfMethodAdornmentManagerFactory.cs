namespace SolvaVex.DebuggerSharedPro.Visualizer.PredictEndOfMethod
{
    using System.ComponentModel.Composition;
    using global::DebuggerShared.Hud.Floating;
    using JetBrains.Annotations;
    using Microsoft.VisualStudio.Text.Editor;
    using Microsoft.VisualStudio.Utilities;

    /// <summary>The adornment layer and managers of the Predict bar at the end of the predicted method.</summary>
    [ContentType("text"), TextViewRole("INTERACTIVE")]
    [Export]
    [Export(typeof(IWpfTextViewCreationListener))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal class PredictEndOfMethodAdornmentManagerFactory : FloatingAdornmentManagerFactory
    {
        private const string LayerName = "PredictEndOfMethodAdornment";
        private const string Key = "PredictEndOfMethodFloatingManager";

        [ImportingConstructor]
        public PredictEndOfMethodAdornmentManagerFactory() : base(Key, LayerName)
        {
        }

#pragma warning disable 0169
        [Export, Name(LayerName), Order(After = PredefinedAdornmentLayers.Text, Before = PredefinedAdornmentLayers.Caret), UsedImplicitly]
        internal AdornmentLayerDefinition _adornmentLayer;
#pragma warning restore 0169
    }
}
