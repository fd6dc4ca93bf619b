using System.Runtime.InteropServices;

namespace SolvaVex.Infrastructure.Common.Interop
{
    /// <summary>Windows' POINT: a point in physical screen pixels.</summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct WIN32POINT
    {
        public int X;
        public int Y;
    }
}
