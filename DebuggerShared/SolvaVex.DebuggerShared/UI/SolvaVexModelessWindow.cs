using System;
using SolvaVex.Infrastructure.Common.UI;

namespace SolvaVex.DebuggerShared.UI
{
    /// <summary>
    /// The base of SolvaVex's modeless windows (breakpoint and tracepoint editors, data tips, the comparison candidate
    /// selector): a <see cref="SolvaVexWindowBase" />, so that it is known as the active SolvaVex window.
    /// </summary>
    public class SolvaVexModelessWindow : SolvaVexWindowBase
    {
        /// <summary>Called once the window is shown and its content first rendered.</summary>
        protected virtual void AfterShow()
        {
        }

        protected override void OnContentRendered(EventArgs e)
        {
            base.OnContentRendered(e);
            AfterShow();
        }
    }
}
