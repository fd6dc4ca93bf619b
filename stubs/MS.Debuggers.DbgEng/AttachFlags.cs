// Stands in for MS.Debuggers.DbgEng.AttachFlags of the Windows debugger engine (dbgeng's DEBUG_ATTACH_* values).
using System;

namespace MS.Debuggers.DbgEng
{
    [Flags]
    public enum AttachFlags : uint
    {
        DEBUG_ATTACH_NONINVASIVE = 0x00000001,
        DEBUG_ATTACH_NONINVASIVE_NO_SUSPEND = 0x00000004
    }
}
