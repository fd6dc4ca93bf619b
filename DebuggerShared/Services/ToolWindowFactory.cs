using System;
using System.Collections.Generic;
using System.Windows;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;
using SolvaVex.Infrastructure.Common.Services;

namespace DebuggerShared.Services
{
    /// <summary>
    /// Makes each SolvaVex tool window once, by its content control's type: Visual Studio's shell creates a tool window
    /// whose pane holds a new control of that type; the control type's GUID is the window's persistence slot.
    /// </summary>
    public class ToolWindowFactory
    {
        private readonly Dictionary<Type, object> _toolWindows = new Dictionary<Type, object>();

        public IToolWindowPane<T> GetToolWindow<T>() where T : FrameworkElement, new()
        {
            if (!_toolWindows.TryGetValue(typeof(T), out object toolWindow))
            {
                toolWindow = CreateToolWindow<T>();
                _toolWindows[typeof(T)] = toolWindow;
            }
            return (IToolWindowPane<T>)toolWindow;
        }

        /// <summary>Whether Visual Studio already has the tool window of that persistence slot.</summary>
        public bool ToolWindowExists(Guid persistenceSlot)
        {
            var shell = (IVsUIShell)VisualStudioServices.GetService(typeof(SVsUIShell));
            return shell != null && shell.FindToolWindow((uint)__VSFINDTOOLWIN.FTW_fFrameOnly, ref persistenceSlot, out IVsWindowFrame frame) == VSConstants.S_OK && frame != null;
        }

        private static ToolWindow<T> CreateToolWindow<T>() where T : FrameworkElement, new()
        {
            var control = new T();
            var pane = new ToolWindowPane { Content = control };
            var shell = (IVsUIShell)VisualStudioServices.GetService(typeof(SVsUIShell));
            Guid persistenceSlot = typeof(T).GUID;
            Guid noToolType = Guid.Empty;
            Guid noCommandUi = Guid.Empty;
            // The window's title is its control's name without the "Control" ending ("TracepointsControl": "Tracepoints").
            string caption = typeof(T).Name.EndsWith("Control") ? typeof(T).Name.Substring(0, typeof(T).Name.Length - "Control".Length) : typeof(T).Name;
            ErrorHandler.ThrowOnFailure(shell.CreateToolWindow((uint)__VSCREATETOOLWIN.CTW_fInitNew, 0, pane, ref noToolType,
                ref persistenceSlot, ref noCommandUi, null, caption, null, out IVsWindowFrame frame));
            return new ToolWindow<T>(control, frame);
        }

        private class ToolWindow<T> : IToolWindowPane<T>, IVsWindowFrameNotify
        {
            public ToolWindow(T contentControl, IVsWindowFrame windowFrame)
            {
                ContentControl = contentControl;
                WindowFrame = windowFrame;
                // The frame tells its view helper when it is shown, hidden or closed.
                windowFrame.SetProperty((int)__VSFPROPID.VSFPROPID_ViewHelper, this);
            }

            public T ContentControl { get; }

            public IVsWindowFrame WindowFrame { get; }

            public event EventHandler OnHide;

            public int OnShow(int fShow)
            {
                if (fShow == (int)__FRAMESHOW.FRAMESHOW_WinHidden || fShow == (int)__FRAMESHOW.FRAMESHOW_WinClosed)
                {
                    OnHide?.Invoke(this, System.EventArgs.Empty);
                }
                return VSConstants.S_OK;
            }

            public int OnMove() => VSConstants.S_OK;

            public int OnSize() => VSConstants.S_OK;

            public int OnDockableChange(int fDockable) => VSConstants.S_OK;
        }
    }
}
