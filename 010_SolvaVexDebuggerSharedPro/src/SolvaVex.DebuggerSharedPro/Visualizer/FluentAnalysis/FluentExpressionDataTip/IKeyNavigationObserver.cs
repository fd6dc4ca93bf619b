/*
 * Raises key-down and key-up events with WPF key arguments to observers of navigation keys.
 */
using System;
using System.Windows.Input;

namespace SolvaVex.DebuggerSharedPro.Visualizer.FluentAnalysis.FluentExpressionDataTip
{
    public interface IKeyNavigationObserver
    {
        event EventHandler<KeyEventArgs> OnKeyDown;
        event EventHandler<KeyEventArgs> OnKeyUp;
    }
}
