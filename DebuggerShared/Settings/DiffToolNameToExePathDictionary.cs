using System;
using System.Collections.Generic;

namespace DebuggerShared
{
    /// <summary>The external compare tools the user can pick, by name, with the path of each one's program.</summary>
    public class DiffToolNameToExePathDictionary : Dictionary<string, string>
    {
        public DiffToolNameToExePathDictionary() : base(StringComparer.OrdinalIgnoreCase)
        {
        }
    }
}
