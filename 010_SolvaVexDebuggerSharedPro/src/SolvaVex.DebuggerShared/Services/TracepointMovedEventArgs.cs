/*
 * Event data naming a breakpoint identifier, its requested location and the file location where it
 * was actually placed. All three constructor arguments are required, and a null for any of them
 * raises ArgumentNullException naming that argument. The properties can be set only by the
 * constructor. ToString prints all three values on one line.
 */
using System;
using DebuggerShared.Services;
using JetBrains.Annotations;

namespace SolvaVex.DebuggerSharedPro.Services
{
    /// <summary>
    /// Arguments for when a breakpoint has been actually set in the debugged process.
    /// </summary>
    public class TracepointMovedEventArgs : EventArgs
    {
        public TracepointMovedEventArgs(
          [NotNull] BreakpointIdentifier identifier, [NotNull] BreakpointLocation location,
          [NotNull] FileLocation actuaLocation)
        {
            if (identifier == null)
            {
                throw new ArgumentNullException(nameof(identifier));
            }

            if (location == null)
            {
                throw new ArgumentNullException(nameof(location));
            }

            if (actuaLocation == null)
            {
                throw new ArgumentNullException(nameof(actuaLocation));
            }

            Identifier = identifier;
            Location = location;
            ActualLocation = actuaLocation;
        }

        public BreakpointIdentifier Identifier
        {
            get; private set;
        }

        public BreakpointLocation Location
        {
            get; private set;
        }

        public FileLocation ActualLocation
        {
            get; private set;
        }

        public override string ToString()
        {
            return $"Identifier: {Identifier}, Location: {Location}, ActualLocation: {ActualLocation}";
        }
    }
}
