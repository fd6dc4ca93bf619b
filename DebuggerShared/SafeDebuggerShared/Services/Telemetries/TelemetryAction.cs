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
        FilterIEnumerable,
        HexadecimalDisplay,
        MakeObjectID,
        DeleteObjectId,
        Pin,
        AddPins,
        CustomExpressionCreation,
        CustomExpressionDelete,
        ConditionalBreakpointAdd,
        ConditionalSearchClear,
        CopyExpression,
        CopyValue,
        CopyWatchItem,
        GoToType,
        GoToDefinition,
        QuickActionAddBreakpointsToEveryMethod,
        QuickActionRemoveAllBreakpointsInClass,
        OpenFluentResultsPaneCommand
    }
}
