/*
 * Event data pairing the new and the previous info of an updated tracepoint. The constructor
 * rejects a null for either with ArgumentNullException, and ToString prints both.
 */
using System;
using DebuggerShared.Visualizer.Tracepoints;

namespace SolvaVex.DebuggerSharedPro.Services
{
    public class TracepointUpdatedEventArgs : EventArgs
    {
        public TracepointUpdatedEventArgs(TracepointInfo newTracepoint, TracepointInfo oldTracepoint)
        {
            if (newTracepoint == null)
            {
                throw new ArgumentNullException(nameof(newTracepoint));
            }
            if (oldTracepoint == null)
            {
                throw new ArgumentNullException(nameof(oldTracepoint));
            }

            NewTracepoint = newTracepoint;
            OldTracepoint = oldTracepoint;
        }

        public TracepointInfo NewTracepoint
        {
            get; private set;
        }

        public TracepointInfo OldTracepoint
        {
            get; private set;
        }

        public override string ToString()
        {
            return $"NewTracepoint: {NewTracepoint}, OldTracepoint: {OldTracepoint}";
        }
    }
}
