/*
 * Event arguments for the tracepoint currently being edited, carrying its message, the requested
 * breakpoint location, the location it actually resolved to and its extra tracepoint data, all
 * fixed at construction.
 */
using System;
using DebuggerShared.Services;

namespace SolvaVex.DebuggerSharedPro.Services
{
    public class CurrentEditedTracepointChangedEventArgs : EventArgs
    {
        public CurrentEditedTracepointChangedEventArgs(string message, BreakpointLocation breakpointLocation, FileLocation actualLocation, TracepointAdditionalData additionalData)
        {
            Message = message;
            BreakpointLocation = breakpointLocation;
            ActualLocation = actualLocation;
            AdditionalData = additionalData;
        }

        /// <summary>
        /// Setters are private, so every handler sees the same values that were passed in.
        /// </summary>
        public string Message { get; private set; }
        public BreakpointLocation BreakpointLocation { get; private set; }
        public FileLocation ActualLocation { get; private set; }
        public TracepointAdditionalData AdditionalData { get; private set; }
    }
}
