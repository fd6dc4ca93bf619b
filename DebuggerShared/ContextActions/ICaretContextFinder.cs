using System;

namespace DebuggerShared.ContextActions
{
    /// <summary>Makes the caret context when the caret rests in a source file, and drops it when the caret moves on.</summary>
    public interface ICaretContextFinder
    {
        event EventHandler<CaretContextChangedEventArgs> ContextCreated;

        event EventHandler<EventArgs> ContextDestroyed;
    }
}
