using System;

namespace DebuggerShared.Hud
{
    /// <summary>A part of the HUD whose annotations of a thrown exception change (the exception HUD is to be drawn again).</summary>
    public interface IExceptionHudAware
    {
        event EventHandler ExceptionHudUpdated;
    }
}
