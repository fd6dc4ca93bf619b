using System;
using SolvaVex.Infrastructure.Common.Services;

namespace DebuggerShared.Services.ErrorNotification
{
    public static class ErrorNotificationLogger
    {
        public static void LogErrorWithoutShowingErrorNotificationUI(string message, Exception exception = null, WarnOrErrorLevel level = WarnOrErrorLevel.Error)
        {
            Logger.SolvaVex.Error(message + " (" + level + ")", exception);
        }

        public static void LogException(Exception exception)
        {
            Logger.LogException(exception);
        }
    }
}
