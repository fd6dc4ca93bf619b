/*
 * Shows a pinned data-tip control as an editor adornment at the end of the line of the last data
 * tip. The constructor builds a PinnedViewModel with an empty string and wraps it in a
 * PinnedControl. It hands the base class a DrawingMechanism bound to the PinnedLayer adornment
 * layer declared here. Draw places the control, and the other methods toggle its visibility,
 * request re-evaluation or tell it that the debugging session ended.
 */
using System.ComponentModel.Composition;
using System.Windows;
using DebuggerShared.Extension_Methods;
using DebuggerShared.Services;
using DebuggerShared.Services.Interfaces;
using DebuggerShared.Visualizer;
using JetBrains.Annotations;
using SolvaVex.DebuggerSharedPro.Hud.PartDataTip;
using Microsoft.VisualStudio.Text.Editor;
using Microsoft.VisualStudio.TextManager.Interop;
using Microsoft.VisualStudio.Utilities;
using SolvaVex.DebuggerSharedPro.Visualizer.DataTip_replacement;
using SolvaVex.DebuggerSharedPro.Visualizer.Pinned;
using SolvaVex.DebuggerSharedPro.Visualizer.Pinned.Control;
using SolvaVex.DebuggerSharedPro.Visualizer.Probing;
using SolvaVex.Infrastructure.Common.Services;

namespace SolvaVex.DebuggerSharedPro.Visualizer
{
    public class PinnedVisualization : DrawnVisualization
    {
        public const string LayerName = "PinnedLayer";
        public PinnedViewModel ViewModel { get; protected set; }
        public PinnedControl Control { get; set; }

        /// <summary>
        /// MEF export that declares the PinnedLayer adornment layer above the Text layer for
        /// interactive text views; the field itself is never read.
        /// </summary>
        [Export(typeof(AdornmentLayerDefinition))]
        [Name(LayerName)]
        [Order(After = "Text")]
        [TextViewRole(PredefinedTextViewRoles.Interactive)]
        [UsedImplicitly]
        private static AdornmentLayerDefinition _editorAdornmentLayer;

        public PinnedVisualization(PinnedVisualizationController controller, System.Collections.Generic.IEnumerable<FrameworkElement> openedPinnedControls) : base(new DrawingMechanism(LayerName, openedPinnedControls))
        {
            ViewModel = new PinnedViewModel(controller, string.Empty);
            Control = new PinnedControl(ViewModel);
        }

        public void Draw()
        {
            // The column is the last column of the line stored in
            // DataTipWindow.LastDataTipLocation, so the control sits after that line's text.
            var column = VisualStudioServices.VsTextManager.GetLastActiveCodeView().GetBuffer().GetLastColumnOfLine1Based(DataTipWindow.LastDataTipLocation.Line);
            var loc = new DebuggerPosition(DataTipWindow.LastDataTipLocation.Line, column);
            Drawer.Draw(Control, loc);

            // Redrawing on each size change keeps the control at loc as its content grows or
            // shrinks.
            Control.SizeChanged += (sender, args) => { Drawer.Draw(Control, loc); };
        }

        public void Clear()
        {
            Drawer.Clear();
        }

        public void Show()
        {
            Control.Visibility = Visibility.Visible;
        }

        public void Hide()
        {
            Control.Visibility = Visibility.Hidden;
        }

        public void NotifyReevaluationRequires()
        {
            Control.NotifyRefreshRequired();
        }

        public void OnEnterDesignMode()
        {
            Control.OnDebuggingSessionEnded();
        }
    }
}
