/*
 * Event data for TracepointHitEvent, holding the display message built from one tracepoint
 * debugger message and set only at construction.
 */
using System;
using SolvaVex.DebuggerSharedPro.Visualizer.TracePoints;

namespace SolvaVex.DebuggerSharedPro.Services
{
    public class TracepointHitEventArgs : EventArgs
    {
        public TracepointHitEventArgs(TracepointDisplayMessage message)
        {
            Message = message;
        }

        public TracepointDisplayMessage Message
        {
            get; private set;
        }
    }
}
