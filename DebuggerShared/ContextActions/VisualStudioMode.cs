using System;

namespace DebuggerShared.ContextActions
{
    /// <summary>The debugger's modes a margin item is offered in.</summary>
    [Flags]
    public enum VisualStudioMode
    {
        DesignMode = 1,
        RunMode = 2,
        BreakMode = 4,
        /// <summary>Every mode: the item's commands are safe to run whatever the debugger does.</summary>
        SafeMode = DesignMode | RunMode | BreakMode
    }
}
