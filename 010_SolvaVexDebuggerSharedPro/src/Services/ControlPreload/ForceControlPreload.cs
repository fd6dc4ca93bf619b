/*
 * At startup, builds each of the two watch controls with a placeholder value and runs it through a
 * full layout pass and an off-screen render. This makes WPF load and apply their templates before
 * either control is first shown.
 */
using System.ComponentModel.Composition;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using SolvaVex.DebuggerSharedPro.Visualizer.WatchTree.UI;
using SolvaVex.Infrastructure.Common.Services;
using SolvaVex.Infrastructure.DataValues;

namespace SolvaVex.DebuggerSharedPro.Services
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    class ForceControlPreload : IStartable
    {
        public void Start()
        {
            var genericWatchControl = new GenericWatchControl() {VariablesToShow = new[] {new InvalidDataValue("n/a", "n/a", "n/a")}};
            var fluentGenericWatchControl = new FluentGenericWatchControl() {VariablesToShow = new[] {new InvalidDataValue("n/a", "n/a", "n/a")}};

            ForceLoadControl(genericWatchControl);
            ForceLoadControl(fluentGenericWatchControl);
        }

        public bool CanWaitForIdle { get { return true; } }


        private void ForceLoadControl(Control item)
        {
            // Wrapping the control in a Viewbox fits it into the fixed 200 by 200 area; Measure,
            // Arrange and UpdateLayout run the layout passes that a window would normally run.
            var viewBox = new Viewbox() {Child = item};
            viewBox.Measure(new Size(200, 200));
            viewBox.Arrange(new Rect(0, 0, 200, 200));
            viewBox.UpdateLayout();

            // The control is rendered into a bitmap at 150 DPI, and the bitmap is then dropped.
            var rtb = new RenderTargetBitmap(200, 200, 150d, 150d, System.Windows.Media.PixelFormats.Pbgra32);
            rtb.Render(viewBox);
        }
    }
}
