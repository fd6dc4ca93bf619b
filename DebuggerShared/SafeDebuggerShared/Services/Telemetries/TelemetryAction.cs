namespace SafeDebuggerShared.Services.Telemetries
{
    /// <summary>What the user did, as reported to telemetry.</summary>
    public enum TelemetryAction
    {
        ShowCreateDumpWindow,
        Click_sidekick_bing,
        Click_sidekick_google,
        Click_sidekick_msdn,
        StackOverflowSearch,
        AddWatch_Self,
        GoToType,
        GoToDefinition,
        QuickActionAddBreakpointsToEveryMethod,
        QuickActionRemoveAllBreakpointsInClass,
        OpenFluentResultsPaneCommand,
        BreakOnExceptions,
        // Breakpoints and tracepoints
        AddBreakpoint_OnSetProperty,
        AddConditionalBreakpoint,
        AddTracePointHere,
        AddTracepoint_Self,
        AddWatchToTracePoint,
        BreakpointEdit,
        BreakpointRemove,
        ConditionalBreakpointAdd,
        DeleteSetterBreakpointContextCommand,
        DeleteSetterTracepoint,
        DisableSetterBreakpointContextCommand,
        DisableSetterTracepointContextCommand,
        EditSetterBreakpointContextCommand,
        EditSetterTracepointContextCommand,
        EnableSetterBreakpointContextCommand,
        EnableSetterTracepointContextCommand,
        QuickActionTracepointOnMethodEntry,
        QuickActionTracepointOnPropertyChange,
        RemoveTracepoint,
        ShowTracePointWindow,
        TracepointEdit,
        TracepointEditorUpdateAndClose,
        UpdateBreakpointAndClose,
        ShowExceptionsWindow
    }
}
