namespace DebuggerShared.UI.AddSetterBreakpoints
{
    /// <summary>Which objects a setter breakpoint or tracepoint stops on.</summary>
    public enum BreakpointTargetType
    {
        WholeClass,
        ObjectInstance,
        OnlyClassMembers,
        InheritedTypes,
        Property,
        DesignTime
    }
}
