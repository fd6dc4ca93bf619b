using System.Collections.Generic;
using System.Linq;
using EnvDTE;
using SolvaVex.Infrastructure.Common.Services;

namespace DebuggerShared.Services
{
    public static class DebuggerBreakpointExtensions
    {
        /// <summary>Where the breakpoints of a file are.</summary>
        public static IEnumerable<DebuggerPosition> GetBreakpointsLocations(this EnvDTE.Debugger debugger, string filePath)
        {
            return debugger.Breakpoints.Cast<Breakpoint>()
                .Where(bp => bp.File == filePath)
                .Select(bp => new DebuggerPosition(bp.FileLine, bp.FileColumn))
                .ToList();
        }

        /// <summary>Sets a breakpoint at a place of a file, in place of the breakpoints that were there.</summary>
        public static void CreateBreakpointOverrideExisting(this EnvDTE.Debugger debugger, string filePath, int line, int column)
        {
            foreach (Breakpoint existing in debugger.Breakpoints.Cast<Breakpoint>()
                         .Where(bp => bp.File == filePath && bp.FileLine == line && bp.FileColumn == column).ToList())
            {
                existing.Delete();
            }
            debugger.Breakpoints.Add(File: filePath, Line: line, Column: column);
        }
    }
}
