using System;

namespace DebuggerShared.UI
{
    /// <summary>What a SolvaVex breakpoint is for; <see cref="IsSetter"/> marks every kind set on a property's setter
    /// (a tracepoint made from a value is <see cref="WithinConditionalStatement"/>: on its property's setter).</summary>
    [Flags]
    public enum BreakpointInfoKind
    {
        None = 0,
        UserBreakpoint = 1,
        Conditional = 2,
        IsSetter = 4,
        SkipToIteration = 8,
        SkipToIterationSideEffect = 16,
        WithinConditionalStatement = IsSetter | 32,
        Setter = IsSetter | 64,
        SetterBreakpoint = Setter,
        SetterMethod = IsSetter | 128
    }
}
