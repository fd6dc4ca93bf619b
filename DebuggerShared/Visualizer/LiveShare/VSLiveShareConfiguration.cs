using System;
using DebuggerShared.Services;

namespace DebuggerShared.Visualizer.LiveShare
{
    /// <summary>Whether this Visual Studio is a guest of a Live Share session (its code is the host's, seen through Live Share).</summary>
    public static class VSLiveShareConfiguration
    {
        // A Live Share guest opens the host's solution and documents under Live Share's own scheme.
        private const string LiveShareScheme = "vsls:";

        public static bool IsLiveShareGuest
        {
            get
            {
                var dte = VisualStudioServices.Dte;
                string solution = dte?.Solution?.FullName;
                return solution != null && solution.StartsWith(LiveShareScheme, StringComparison.OrdinalIgnoreCase);
            }
        }
    }
}
