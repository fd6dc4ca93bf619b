using System;

namespace SolvaVex.DebuggerSharedPro.Visualizer.WatchTree.UI
{
    /// <summary>A saved snapshot was deleted, by its name.</summary>
    public class ValueDeletedEventArgs : EventArgs
    {
        public ValueDeletedEventArgs(string name)
        {
            Name = name;
        }

        public string Name { get; }
    }
}
