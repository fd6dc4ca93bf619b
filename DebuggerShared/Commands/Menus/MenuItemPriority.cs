namespace DebuggerShared.Commands.Menus
{
    /// <summary>Where a quick action stands among the others: the lowest value first.</summary>
    public enum MenuItemPriority
    {
        Highest,
        Set,
        EditCodeMappedBreakpoint,
        DebuggerSharedNavigation,
        DebuggerSharedCommonTasks,
        DebuggerShared,
        Debug,
        Basic
    }
}
