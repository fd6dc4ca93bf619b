namespace SolvaVex.Infrastructure.Common.Interop
{
    /// <summary>The mouse's window messages, as a mouse hook gets them in its wParam.</summary>
    public enum Win32MouseMessages
    {
        WM_MOUSEMOVE = 0x0200,
        WM_LBUTTONDOWN = 0x0201,
        WM_LBUTTONUP = 0x0202,
        WM_RBUTTONDOWN = 0x0204,
        WM_RBUTTONUP = 0x0205,
        WM_MOUSEWHEEL = 0x020A
    }
}
