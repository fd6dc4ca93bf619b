using System;
using SolvaVex.DebuggerSharedPro.Visualizer.ContextMenuProvider.Factory;

namespace SolvaVex.DebuggerSharedPro.Visualizer.WatchTree.UI
{
    /// <summary>A snapshot was saved: the candidate to compare with that it now is.</summary>
    public class ValueSavedEventArgs : EventArgs
    {
        public ValueSavedEventArgs(ComparisonCandidate value)
        {
            Value = value;
        }

        public ComparisonCandidate Value { get; }
    }
}
