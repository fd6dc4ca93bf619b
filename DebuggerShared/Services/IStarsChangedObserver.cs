using System;

namespace DebuggerShared.Services
{
    /// <summary>Tells when a member of a type is starred or unstarred, so every tree showing values of that type shows it too.</summary>
    public interface IStarsChangedObserver
    {
        event EventHandler<StarsChangedEventArgs> StarsChanged;
    }
}
