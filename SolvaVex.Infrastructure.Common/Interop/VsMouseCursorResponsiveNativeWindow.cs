using System;
using System.Runtime.InteropServices;
using System.Windows.Interop;

namespace SolvaVex.Infrastructure.Common.Interop
{
    /// <summary>
    /// Keeps a window's own mouse cursor while Visual Studio shows its busy cursor (during an evaluation in the
    /// debugged program): the window answers WM_SETCURSOR itself over its client area, with the arrow.
    /// </summary>
    public static class VsMouseCursorResponsiveNativeWindow
    {
        private const int WM_SETCURSOR = 0x0020;
        private const int HTCLIENT = 1;
        private const int IDC_ARROW = 32512;

        [DllImport("user32.dll")]
        private static extern IntPtr LoadCursor(IntPtr hInstance, IntPtr lpCursorName);

        [DllImport("user32.dll")]
        private static extern IntPtr SetCursor(IntPtr hCursor);

        public static void OverrideWmSetCursor(IntPtr windowHandle)
        {
            HwndSource.FromHwnd(windowHandle)?.AddHook(WndProc);
        }

        private static IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            if (msg == WM_SETCURSOR && (lParam.ToInt64() & 0xFFFF) == HTCLIENT)
            {
                SetCursor(LoadCursor(IntPtr.Zero, new IntPtr(IDC_ARROW)));
                handled = true;
                return new IntPtr(1);
            }
            return IntPtr.Zero;
        }
    }
}
