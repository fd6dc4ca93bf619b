/*
 * Creates the floating adornment manager for the recursion HUD on interactive text views,
 * exporting itself as a view-creation listener and declaring the adornment layer it draws into.
 */
using System.ComponentModel.Composition;
using System.Windows.Controls;
using System.Windows.Input;
using DebuggerShared.Hud.Floating;
using JetBrains.Annotations;
using Microsoft.VisualStudio.Utilities;

namespace SolvaVex.DebuggerSharedPro.Hud.Implementation.Recursion
{
    using Microsoft.VisualStudio.Text.Editor;

    [ContentType("text"), TextViewRole("INTERACTIVE")]
    [Export]
    [Export(typeof(IWpfTextViewCreationListener))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal class RecursionAdornmentManagerFactory : FloatingAdornmentManagerFactory
    {
        private const string LayerName = "RecursionHud";
        private const string Key = "RecursionHudFloatingManager";
        [ImportingConstructor]
        public RecursionAdornmentManagerFactory() :base(Key,LayerName) { }

        /// <summary>
        /// The export metadata on this field defines the layer named by LayerName, drawn above text
        /// and below the caret; the field itself is never assigned.
        /// </summary>
        [Export]
        [Name(LayerName)]
        [Order(Before = "Caret", After = "Text")]
        [UsedImplicitly]
        internal AdornmentLayerDefinition _adornmentLayer;

    }
}
