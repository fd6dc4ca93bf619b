using System;

namespace SolvaVex.Infrastructure.Common.Interop
{
    /// <summary>A call of a Windows hook: its code and message parameters; a handler that sets <see cref="Handled"/> swallows the message.</summary>
    public class HookProcArgs : EventArgs
    {
        public HookProcArgs(int code, IntPtr wParam, IntPtr lParam)
        {
            Code = code;
            WParam = wParam;
            LParam = lParam;
        }

        public int Code { get; }

        public IntPtr WParam { get; }

        public IntPtr LParam { get; }

        public bool Handled { get; set; }
    }
}
