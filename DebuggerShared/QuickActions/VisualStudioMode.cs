using System;

namespace DebuggerShared.QuickActions
{
    /// <summary>The debugger modes Visual Studio is in; a margin item shows in the modes it is available in.</summary>
    [Flags]
    public enum VisualStudioMode
    {
        None = 0,
        DesignMode = 1,
        RunMode = 2,
        BreakMode = 4,
        /// <summary>Every mode: the item's actions are safe to run whatever the debugger does.</summary>
        SafeMode = DesignMode | RunMode | BreakMode
    }
}
