using System;
using System.Runtime.InteropServices;

namespace SolvaVex.Infrastructure.Common.Interop
{
    /// <summary>
    /// A Windows hook of the UI thread (mouse or keyboard) that raises <see cref="OnHookCallback"/> for each message
    /// while it is hooked.
    /// </summary>
    public class SystemHook : IDisposable
    {
        private delegate IntPtr HookProc(int code, IntPtr wParam, IntPtr lParam);

        private readonly Win32HookTypeEnum _hookType;
        private readonly HookProc _hookProc;
        private IntPtr _hookHandle = IntPtr.Zero;

        public SystemHook(Win32HookTypeEnum hookType)
        {
            _hookType = hookType;
            // Kept in a field: the delegate must live as long as Windows may call it.
            _hookProc = HookCallback;
        }

        public event EventHandler<HookProcArgs> OnHookCallback;

        public bool IsHooked => _hookHandle != IntPtr.Zero;

        public void Hook()
        {
            if (IsHooked)
            {
                return;
            }

            _hookHandle = SetWindowsHookEx((int)_hookType, _hookProc, IntPtr.Zero, GetCurrentThreadId());
        }

        public void Unhook()
        {
            if (!IsHooked)
            {
                return;
            }

            UnhookWindowsHookEx(_hookHandle);
            _hookHandle = IntPtr.Zero;
        }

        public void Dispose()
        {
            Unhook();
        }

        private IntPtr HookCallback(int code, IntPtr wParam, IntPtr lParam)
        {
            var args = new HookProcArgs(code, wParam, lParam);
            OnHookCallback?.Invoke(this, args);
            return args.Handled ? new IntPtr(1) : CallNextHookEx(_hookHandle, code, wParam, lParam);
        }

        [DllImport("user32.dll", SetLastError = true)]
        private static extern IntPtr SetWindowsHookEx(int idHook, HookProc lpfn, IntPtr hMod, uint dwThreadId);

        [DllImport("user32.dll", SetLastError = true)]
        private static extern bool UnhookWindowsHookEx(IntPtr hhk);

        [DllImport("user32.dll")]
        private static extern IntPtr CallNextHookEx(IntPtr hhk, int nCode, IntPtr wParam, IntPtr lParam);

        [DllImport("kernel32.dll")]
        private static extern uint GetCurrentThreadId();
    }
}
