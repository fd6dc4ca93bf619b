using EnvDTE;
using EnvDTE90a;

namespace DebuggerShared.Services
{
    /// <summary>Reads the location of a Visual Studio breakpoint.</summary>
    public static class BreakpointLocationHelper
    {
        /// <returns>The file or function location, or null for other kinds (address, data).</returns>
        public static BreakpointLocation FromBreakpoint3(Breakpoint3 bp)
        {
            return Create(bp.LocationType, bp.File, bp.FileLine, bp.FileColumn, bp.FunctionName, bp.FunctionLineOffset, bp.FunctionColumnOffset);
        }

        /// <returns>The file or function location, or null for other kinds (address, data).</returns>
        public static BreakpointLocation FromBreakpoint(Breakpoint bp)
        {
            return Create(bp.LocationType, bp.File, bp.FileLine, bp.FileColumn, bp.FunctionName, bp.FunctionLineOffset, bp.FunctionColumnOffset);
        }

        private static BreakpointLocation Create(dbgBreakpointLocationType type, string file, int fileLine, int fileColumn,
            string functionName, int functionLineOffset, int functionColumnOffset)
        {
            switch (type)
            {
                case dbgBreakpointLocationType.dbgBreakpointLocationTypeFile:
                    return new FileBreakpointLocation(file, fileLine, fileColumn);
                case dbgBreakpointLocationType.dbgBreakpointLocationTypeFunction:
                    return new FunctionBreakpointLocation(functionName, functionLineOffset, functionColumnOffset);
                default:
                    return null;
            }
        }
    }
}
