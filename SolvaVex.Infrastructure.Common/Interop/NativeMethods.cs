using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;

namespace SolvaVex.Infrastructure.Common.Interop
{
    /// <summary>Win32 calls on SolvaVex's own windows.</summary>
    public static class NativeMethods
    {
        private const int GWL_STYLE = -16;
        private const int WS_SYSMENU = 0x00080000;

        [DllImport("user32.dll", SetLastError = true)]
        private static extern int GetWindowLong(IntPtr hWnd, int nIndex);

        [DllImport("user32.dll")]
        private static extern int SetWindowLong(IntPtr hWnd, int nIndex, int dwNewLong);

        /// <summary>Takes the system menu off the window's caption, and with it the minimize, maximize and close buttons.</summary>
        public static void RemoveAllControlButtons(Window window)
        {
            var handle = new WindowInteropHelper(window).Handle;
            SetWindowLong(handle, GWL_STYLE, GetWindowLong(handle, GWL_STYLE) & ~WS_SYSMENU);
        }
    }
}
