using System.Collections.Generic;

namespace SolvaVex.Debugger.Probe.Predict
{
    /// <summary>The branches an if took, in the order it was reached (true for the if's own branch).</summary>
    public class BranchTrueFalseValues
    {
        public BranchTrueFalseValues(IReadOnlyList<bool> booleans)
        {
            Booleans = booleans;
        }

        public IReadOnlyList<bool> Booleans { get; }
    }
}
