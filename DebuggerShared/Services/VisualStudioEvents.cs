using System;
using EnvDTE;
using EnvDTE80;

namespace DebuggerShared.Services
{
    /// <summary>Visual Studio's events, raised from the DTE's event objects.</summary>
    public static class VisualStudioEvents
    {
        // The DTE raises events only while its event objects are referenced.
        private static DTEEvents _dteEvents;

        public static event EventHandler BeginShutdown;

        internal static void Initialize(DTE2 dte)
        {
            _dteEvents = dte.Events.DTEEvents;
            _dteEvents.OnBeginShutdown += OnBeginShutdown;
        }

        internal static void OnBeginShutdown()
        {
            BeginShutdown?.Invoke(null, EventArgs.Empty);
        }
    }
}
