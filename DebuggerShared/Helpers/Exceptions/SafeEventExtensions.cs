using System;
using DebuggerShared.Services.ErrorNotification;

namespace DebuggerShared.Helpers.Exceptions
{
    public static class SafeEventExtensions
    {
        /// <summary>Calls every handler of the event; a handler that throws is logged and the others still run.</summary>
        public static void RaiseEventSafely<T>(this EventHandler<T> handler, T args)
        {
            if (handler == null)
            {
                return;
            }
            foreach (EventHandler<T> subscriber in handler.GetInvocationList())
            {
                try
                {
                    subscriber(null, args);
                }
                catch (Exception exception)
                {
                    ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI("Error in an event handler", exception);
                }
            }
        }
    }
}
