using System;
using System.Runtime.InteropServices;

namespace SolvaVex.Infrastructure.Common.Interop
{
    /// <summary>Windows' MOUSEHOOKSTRUCT, which a mouse hook gets in its lParam.</summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct WIN32MOUSEHOOKSTRUCT
    {
        public WIN32POINT pt;
        public IntPtr hwnd;
        public uint wHitTestCode;
        public IntPtr dwExtraInfo;
    }
}
