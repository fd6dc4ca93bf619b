/*
 * Event arguments for adding and deleting a tracepoint; each checks its required inputs in the
 * constructor and renders its contents as text through ToString.
 */
using System;
using DebuggerShared.Services;
using DebuggerShared.Visualizer.Tracepoints;
using JetBrains.Annotations;

namespace SolvaVex.DebuggerSharedPro.Services
{
    public class TracepointAddedEventArgs : EventArgs
    {
        /// <summary>
        /// A null tracepoint throws ArgumentNullException, so handlers can read TracepointInfo
        /// without a null check.
        /// </summary>
        public TracepointAddedEventArgs([NotNull] TracepointInfo tracepointInfo)
        {
            if (tracepointInfo == null)
                throw new ArgumentNullException("tracepointInfo");

            TracepointInfo = tracepointInfo;
        }

        public TracepointInfo TracepointInfo { get; private set; }

        public override string ToString()
        {
            return String.Format("TracepointInfo: {0}", TracepointInfo);
        }
    }

    public class TracepointDeletedEventArgs : EventArgs
    {
        /// <summary>
        /// Identifier and location are required and throw ArgumentNullException when null; the
        /// actual location is optional and stored as given, possibly null.
        /// </summary>
        public TracepointDeletedEventArgs([NotNull] BreakpointIdentifier identifier, [NotNull] BreakpointLocation location, [CanBeNull] FileLocation actualLocation)
        {
            if (identifier == null)
                throw new ArgumentNullException("identifier");

            if (location == null)
                throw new ArgumentNullException("location");

            Identifier = identifier;
            Location = location;
            ActualLocation = actualLocation;
        }

        public BreakpointIdentifier Identifier { get; private set; }
        public BreakpointLocation Location { get; private set; }
        public FileLocation ActualLocation { get; private set; }

        public override string ToString()
        {
            // A null ActualLocation formats as an empty string, because String.Format writes
            // nothing for null arguments.
            return String.Format("Identifier: {0}, Location: {1}, ActualLocation: {2}", Identifier, Location, ActualLocation);
        }
    }
}
