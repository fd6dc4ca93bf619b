using System.Windows;
using Microsoft.CodeAnalysis.Text;
using SolvaVex.DebuggerShared.UI;

namespace DebuggerShared.Visualizer.DataTip_replacement
{
    /// <summary>The window of SolvaVex's data tip: it fades while Ctrl is held, and closes when the mouse leaves it.</summary>
    public abstract class DataTipWindowBase : SolvaVexModelessWindow
    {
        public static readonly DependencyProperty IsWindowEnabledProperty =
            DependencyProperty.Register("IsWindowEnabled", typeof(bool), typeof(DataTipWindowBase), new PropertyMetadata(true));

        /// <summary>False while the window only lets the code under it be seen (Ctrl held).</summary>
        public bool IsWindowEnabled
        {
            get { return (bool)GetValue(IsWindowEnabledProperty); }
            set { SetValue(IsWindowEnabledProperty, value); }
        }

        /// <summary>Making the window's content failed; the window shows nothing.</summary>
        public bool IsErrorOccured { get; protected set; }

        public void SetOriginalLevelOpacity()
        {
            Opacity = 1;
        }

        public void ReduceOpacity()
        {
            Opacity = 0.2;
        }

        /// <summary>Whether the mouse, where it is now, may close the window.</summary>
        public abstract bool IsEligibleToBeClosedOnMouse();

        /// <summary>Whether the window shows the data tip of the code at <paramref name="span"/>.</summary>
        public abstract bool IsShowingDataTipOver(TextSpan span);
    }
}
