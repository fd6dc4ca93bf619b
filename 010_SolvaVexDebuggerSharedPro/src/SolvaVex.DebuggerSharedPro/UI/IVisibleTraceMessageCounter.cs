/*
 * Exposes a pending message count and raises an event when it changes.
 */
using System;

namespace SolvaVex.DebuggerSharedPro.UI
{
    public interface IVisibleTraceMessageCounter
    {
        event EventHandler<EventArgs> PendingMessageCountChanged;
        int PendingMessageCount { get; }
    }

}
