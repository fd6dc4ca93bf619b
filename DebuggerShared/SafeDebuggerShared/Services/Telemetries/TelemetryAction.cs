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
        StackOverflowException,
        PropertyEvalException,
        OperationCanceled,
        OperationTimedOut,
        FluentActivated,
        Export,
        ExportToExcel,
        AddComparedValue_WatchTree,
        CompareSelect,
        SnapshotSaved,
        Comparison
    }
}
