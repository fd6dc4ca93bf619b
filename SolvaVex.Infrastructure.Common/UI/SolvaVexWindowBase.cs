using System;
using System.Windows;

namespace SolvaVex.Infrastructure.Common.UI
{
    /// <summary>
    /// The base of SolvaVex's own windows. It knows which of them is active, so that a window that SolvaVex opens
    /// next (a progress window, a data tip) can place itself by it.
    /// </summary>
    public class SolvaVexWindowBase : Window
    {
        public SolvaVexWindowBase()
        {
            Activated += OnActivated;
            Deactivated += OnDeactivatedOrClosed;
            Closed += OnDeactivatedOrClosed;
        }

        public static SolvaVexWindowBase ActiveSolvaVexWindow { get; private set; }

        public Point GetCenter()
        {
            return new Point(Left + ActualWidth / 2, Top + ActualHeight / 2);
        }

        private void OnActivated(object sender, EventArgs e)
        {
            ActiveSolvaVexWindow = this;
        }

        private void OnDeactivatedOrClosed(object sender, EventArgs e)
        {
            if (ActiveSolvaVexWindow == this)
            {
                ActiveSolvaVexWindow = null;
            }
        }
    }
}
