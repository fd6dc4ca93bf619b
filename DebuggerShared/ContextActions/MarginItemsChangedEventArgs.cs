using DebuggerShared.Misc;

namespace DebuggerShared.ContextActions
{
    /// <summary>The margin items of some lines of a document changed.</summary>
    public class MarginItemsChangedEventArgs : System.EventArgs
    {
        public MarginItemsChangedEventArgs(string fullPath, NormalizedLineSpanCollection affectedLines)
        {
            FullPath = fullPath;
            AffectedLines = affectedLines;
        }

        public string FullPath { get; }

        public NormalizedLineSpanCollection AffectedLines { get; }
    }
}
