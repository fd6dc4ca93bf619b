namespace DebuggerShared.Services.ErrorNotification
{
    /// <summary>How serious a logged error is; <see cref="ErrorNotificationLogger"/> writes it into the log entry.</summary>
    public enum WarnOrErrorLevel
    {
        Error,
        Warn,
        ShowUI,
        High,
        NonCriticalError,
        Critical,
        Settings,
        ErrorShowToUser,
        HandledError
    }
}
