/*
 * Carries the breakpoint passed to SetCurrentlyEditedBreakpoint when a controller raises
 * CurrentlyEditedBreakpointChanged; it is set once in the constructor.
 */
using System;
using DebuggerShared.Services;

namespace SolvaVex.DebuggerSharedPro.UI.AddSetterBreakpoints
{
    public class CurrentEditedBreakpointChangedEventArgs<TBreakpointInfo> : EventArgs where TBreakpointInfo : BreakpointInfoBase
    {
        public CurrentEditedBreakpointChangedEventArgs(TBreakpointInfo info)
        {
            Info = info;
        }

        public TBreakpointInfo Info { get; private set; }
    }
}
