namespace SolvaVex.Infrastructure.Common.Interop
{
    /// <summary>The kinds of Windows hook SolvaVex sets (SetWindowsHookEx's idHook).</summary>
    public enum Win32HookTypeEnum
    {
        WH_KEYBOARD = 2,
        WH_MOUSE = 7,
        Keyboard = WH_KEYBOARD,
        Mouse = WH_MOUSE
    }
}
