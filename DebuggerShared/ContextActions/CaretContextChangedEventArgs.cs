using System;

namespace DebuggerShared.ContextActions
{
    /// <summary>A new caret context was made (the caret rested at a place).</summary>
    public class CaretContextChangedEventArgs : EventArgs
    {
        public CaretContextChangedEventArgs(CaretContextData context)
        {
            Context = context;
        }

        public CaretContextData Context { get; }
    }
}
