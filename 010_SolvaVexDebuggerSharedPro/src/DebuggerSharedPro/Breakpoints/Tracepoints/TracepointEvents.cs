/*
 * Two event-argument types for the tracepoint editor: one raised when the editor opens for a given
 * tracepoint, and one that reports the editor's new position and size together with the tracepoint
 * it shows.
 */
using System;
using DebuggerShared.Visualizer.Tracepoints;

namespace SolvaVex.DebuggerSharedPro.Services
{
    public class TracepointEditorOpeningEventArgs : EventArgs
    {
        public TracepointEditorOpeningEventArgs(TracepointInfo tracepointInfo)
        {
            TracepointInfo = tracepointInfo;
        }

        public TracepointInfo TracepointInfo { get; private set; }
    }

    public class TracepointEditorChangedEventArgs : EventArgs
    {
        /// <summary>
        /// Values are stored as given with no range checks; the parameter order is top, left,
        /// height, width.
        /// </summary>
        public TracepointEditorChangedEventArgs(double top, double left, double height, double width, TracepointInfo tp)
        {
            Top = top;
            Left = left;
            Height = height;
            Width = width;
            ViewedTracepoint = tp;
        }

        public TracepointInfo ViewedTracepoint { get; private set; }
        public double Top { get; private set; }
        public double Left { get; private set; }
        public double Height { get; private set; }
        public double Width { get; set; }
    }
}
