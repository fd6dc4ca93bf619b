using System.Collections.Generic;

namespace DebuggerShared.Commands.Compare
{
    /// <summary>The diff tools a comparison can be shown in, and the one the user chose.</summary>
    public interface ICompareToolsFinder
    {
        List<string> GetCompareTools();

        string GetSelectedCompareTool();
    }
}
