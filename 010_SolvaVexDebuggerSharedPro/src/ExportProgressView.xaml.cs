/*
 * Places the export progress window when it loads: around the center of the active SolvaVex window
 * if one exists and belongs to this thread, otherwise through CenterWindowToVisualStudioWindow.
 */
using System.Windows;
using System.Windows.Controls;
using DebuggerShared.Extension_Methods.DotNet_Extensions;
using SolvaVex.Infrastructure.Common.UI;

namespace SolvaVex.DebuggerSharedPro.Commands.Export
{
    /// <summary>
    /// Interaction logic for ExportProgressView.xaml
    /// </summary>
    public partial class ExportProgressView
    {
        public ExportProgressView()
        {
            InitializeComponent();
            // CheckAccess keeps the code from reading a window owned by another thread; the center
            // is read here and applied later in Loaded.
            var center = SolvaVexWindowBase.ActiveSolvaVexWindow != null && SolvaVexWindowBase.ActiveSolvaVexWindow.CheckAccess()
                ? SolvaVexWindowBase.ActiveSolvaVexWindow?.GetCenter()
                : null;
            this.Loaded += (e, a) =>
            {
                if (center != null)
                {
                    this.CenterWindowAroundPoint((Point)center);
                }
                else
                {
                    this.CenterWindowToVisualStudioWindow();
                }
            };
        }
    }
}
